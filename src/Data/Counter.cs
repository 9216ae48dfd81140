/*
 * Wraps an integer that callers read with Get and change with Add; a negative Add lowers it.
 */
namespace Data
{
    public class Counter
    {
        private int _Value;

        public Counter(int value = 0)
        {
            _Value = value;
        }

        public int Get()
        {
            return _Value;
        }

        public void Add(int value)
        {
            _Value += value;
        }
    }
}
