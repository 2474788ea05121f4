/*
 * Holds a part name without change notification; ToString returns that name, so list controls
 * display it.
 */
namespace FenraVik.PhaseVisualizer
{
    public class MyPart
    {


        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
