/*
 * Fixed-size circular queue of uint values. PutData writes at the put index and GetData reads at
 * the get index, each wrapping to zero at the end of the array, and the gap between the two
 * indexes is the item count.
 */
namespace LANVIVIA_BaseBoard_Test
{
    class RingBuffer
    {

        public RingBuffer(uint size)
        {
            m_size =size;

            m_data = new uint[size];
            m_pGet=0;

            m_pPut = 0;
        }

        public uint Size
        {
            get { return m_size;}
        }

        public uint filled
        {
            get
            {
                // Example with size 8: get 6 and put 2 give (8 - 6) + 2 = 4. Equal indexes give 0.
                if (m_pPut >= m_pGet)
                    return m_pPut - m_pGet;
                else
                {
                    return (m_size - m_pGet) + m_pPut;
                }
            }
        }

        public bool hasData()
        {
            if (m_pPut != m_pGet)
                return true;
            else
                return false;
        }
        public void PutData(uint data)
        {
            m_data[m_pPut++] = data;
            if (m_pPut >= m_size)
                m_pPut=0; //wrap around
        }


        public uint GetData()
        {

            uint i = m_data[m_pGet++];
            if (m_pGet >= m_size)
                m_pGet=0; // wrap around
            return  i;
        }

        private  uint m_pGet;
        private  uint m_pPut;
        private uint m_size;
        private uint[] m_data;






    }
}
