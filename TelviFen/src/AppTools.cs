/*
 * Posts work to the user interface's thread and reads the high-resolution timer, and RelayCommand
 * binds a button to a delegate that is always enabled.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace TelviFen
{
   public static partial class AppTools
   {
      /// <summary>The user interface's context, taken when the model is made on its thread; none in tests.</summary>
      public static SynchronizationContext Context;

      public static void Dispatch(Action action)
      {
         // Runs at once when there is no context or the caller is already on its thread. Otherwise
         // it posts without waiting, so the action runs later.
         if (Context == null || Context == SynchronizationContext.Current)
            action();
         else
            Context.Post(state => action(), null);
      }

      public static void Dispatch<T>(Action<T> action, T argument)
      {
         // A null action is ignored.
         if (action != null)
            Dispatch(() => action(argument));
      }

      public static void QueryPerformanceFrequency(ref long frequency)
      {
         // Gives the ticks per second of the timestamps below; a tick difference divided by it
         // gives seconds.
         frequency = Stopwatch.Frequency;
      }

      public static void QueryPerformanceCounter(ref long counter)
      {
         counter = Stopwatch.GetTimestamp();
      }
   }

   public class RelayCommand : System.Windows.Input.ICommand
   {
      private readonly Action<object> execute;

      public RelayCommand(Action<object> execute)
      {
         this.execute = execute;
      }

      public event EventHandler CanExecuteChanged { add { } remove { } }

      public bool CanExecute(object parameter)
      {
         return true;
      }

      public void Execute(object parameter)
      {
         execute(parameter);
      }
   }
}
