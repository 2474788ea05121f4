/*
 * Plain holder for one model phase as shown in the phase list: name, number, three comment texts
 * and a selection tick. Setters only store the value and raise no change notification, so the UI
 * is not told of changes made from code.
 */
namespace FenraVik.PhaseVisualizer
{
    public class MyPhase    
    {
        #region Proporties
        /// <summary>
        /// Tick state; the side panel's SelectedPhases reads it to decide which phases go into the
        /// view filter.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
            }
        }

        /// <summary>
        /// Filled from the phase's COUNTED user property, and matched by the search box along with
        /// name and number.
        /// </summary>
        private string _PhaseComment1;
        public string PhaseComment1
        {
            get
            {
                return _PhaseComment1;
            }
            set
            {
                _PhaseComment1 = value;
            }
        }

        private string _PhaseComment2;
        public string PhaseComment2
        {
            get
            {
                return _PhaseComment2;
            }
            set
            {
                _PhaseComment2 = value;
            }
        }

        private string _PhaseComment3;
        public string PhaseComment3
        {
            get
            {
                return _PhaseComment3;
            }
            set
            {
                _PhaseComment3 = value;
            }
        }

        private string _PhaseName;
        public string PhaseName
        {
            get
            {
                return _PhaseName;
            }
            set
            {
                _PhaseName = value;
            }
        }
        private int _PhaseNumber;
        public int PhaseNumber
        {
            get
            {
                return _PhaseNumber;
            }
            set
            {
                _PhaseNumber = value;
            }
        }


        /// <summary>
        /// List controls show the phase by its name.
        /// </summary>
        public override string ToString()
        {
            return PhaseName;
        }
        #endregion
    }
}
