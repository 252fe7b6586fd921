/*
 * Draws a horizontal bar whose coloured part shows Value as a fraction of MaxValue, coloured by
 * comparing Value with the BadValue and VeryBadValue thresholds. Update recomputes everything. It
 * runs when the control loads and whenever Value changes; changing the other properties alone does
 * not redraw the bar. Brushes are looked up by key in the control's resources.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace TelviFen
{
    public partial class PerformanceBar : UserControl
    {
        /// <summary>
        /// Smallest fraction of the width the coloured part takes, so a very low value still shows
        /// a visible bar.
        /// </summary>
        const double MinFraction = 0.1;

        public PerformanceBar()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(PerformanceBar_Loaded);
        }

        void PerformanceBar_Loaded(object sender, RoutedEventArgs e)
        {
            Update();
        }
        
        public double MaxValue
        {
            get
            {
                return (double)GetValue(MaxValueProperty);
            }
            set
            {
                SetValue(MaxValueProperty, value);
            }
        }        

        public double VeryBadValue
        {
            get
            {
                return (double)GetValue(VeryBadValueProperty);
            }

            set
            {
                SetValue(VeryBadValueProperty, value);
            }
        }        

        public double BadValue
        {
            get
            {
                return (double)GetValue(BadValueProperty);
            }
            set
            {
                SetValue(BadValueProperty, value);
            }
        }
        
        public double Value
        {
            get
            {
                return (double)GetValue(ValueProperty);
            }
            set
            {
                SetValue(ValueProperty, value);
            }
        }

        public string Text
        {
            get
            {
                return (string)GetValue(TextProperty);
            }
            set
            {
                SetValue(TextProperty, value);
            }
        }

        /// <summary>
        /// Registered as the change callback of Value only.
        /// </summary>
        public static void OnValueChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            PerformanceBar userControl = obj as PerformanceBar;
            if (userControl == null)
            {
                return;
            }            
        
            userControl.Update();
        }

        void Update()
        {
            this.backRectangle.Width = this.Width;

            // NaN, which is the default of Value, and -2 both hide the bar, its background and its
            // text entirely.
            bool isError = double.IsNaN(this.Value) || this.Value == -2;

            this.colouredRectangle.Visibility = this.valueText.Visibility = this.backRectangle.Visibility = isError ? Visibility.Hidden : Visibility.Visible;

            if (isError)
            {
                return;
            }

            // With the default thresholds of 0.25 and 0.5, a value of 0.2 is very bad, 0.4 is bad,
            // and 0.5 or above is good.
            string brush;
            if (this.Value < this.VeryBadValue)
            {
                brush = "VeryBadBrush";
            }
            else
            {
                if (this.Value < this.BadValue)
                {
                    brush = "BadBrush";
                }
                else
                {
                    brush = "GoodBrush";
                }
            }            

            colouredRectangle.Fill = (Brush)this.Resources[brush];

            // Clamps the value to between MinFraction * MaxValue and MaxValue. With MaxValue 1 and
            // Width 200, a value of 0.05 is raised to 0.1 and gives 20 pixels, and 0.7 gives 140.
            double value = this.Value;            
            double minValue = MinFraction * MaxValue;
            if (value < minValue)
            {
                value = minValue;
            }
            else
            { 
                if (value > MaxValue)
                {
                    value = MaxValue;
                }
            }
            colouredRectangle.Width = this.Width * (value / this.MaxValue);
        }

        /// <summary>
        /// Defaults to NaN, so a bar whose value has not been set stays hidden.
        /// </summary>
        private static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(PerformanceBar),
                new FrameworkPropertyMetadata(double.NaN, new PropertyChangedCallback(OnValueChanged)));

        private static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PerformanceBar));
 
        private static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(PerformanceBar),
            new FrameworkPropertyMetadata(1D));

        private static readonly DependencyProperty BadValueProperty = DependencyProperty.Register("BadValue", typeof(double), typeof(PerformanceBar),
            new FrameworkPropertyMetadata(0.5D));

        private static readonly DependencyProperty VeryBadValueProperty = DependencyProperty.Register("VeryBadValue", typeof(double), typeof(PerformanceBar),
            new FrameworkPropertyMetadata(0.25D));

    }
}
