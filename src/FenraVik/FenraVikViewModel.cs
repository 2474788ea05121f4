/*
 * Root view model that hands out three child view models for the assembly viewer, the generic
 * panel and the phase visualizer, each created on first read and given this object's Host. It also
 * defines CommandHandler, the ICommand wrapper that the phase visualizer builds its commands from.
 * A command runs either a parameterless action or one that takes the command parameter, and
 * reports a can-execute flag that is fixed at construction.
 */
using System;
using System.Windows.Input;
using FenraVik.PhaseVisualizer;
using Fusion;
using Tekla.Structures.Filtering;
using Tekla.Structures.Filtering.Categories;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.TeklaStructuresInternal;
using TeklaStructures = Tekla.Structures;
using FenraVik.AssemblyViewer;
using FenraVik.GenericViewer;

namespace FenraVik
{
    public class FenraVikViewModel : ViewModel
    {
        #region Proporties

        private AssemblyViewerViewModel _assemblyviewerDataContext;
        public AssemblyViewerViewModel AssemblyviewerDataContext
        {
            get
            {
                // Created once and cached; the child takes whatever Host holds at this first read,
                // so a later change of Host is not passed on to it.
                if (_assemblyviewerDataContext == null)
                {
                    _assemblyviewerDataContext = new AssemblyViewerViewModel();
                    _assemblyviewerDataContext.Host = Host;
                }
                return _assemblyviewerDataContext;
            }
        }

        private GenericPanelViewModel _genericPanelDataContext;

        public GenericPanelViewModel GenericPanelDataContext
        {
            get
            {
                if (_genericPanelDataContext == null)
                {
                    _genericPanelDataContext = new GenericPanelViewModel();
                    _genericPanelDataContext.Host = Host;
                }
                return _genericPanelDataContext;
            }
        }

        private SidePanelViewModel _PhaseVisualizerDataContext;
        public SidePanelViewModel PhaseVisualizerDataContext
        {
            get
            {
                if (_PhaseVisualizerDataContext == null)
                {
                    _PhaseVisualizerDataContext = new SidePanelViewModel();
                    _PhaseVisualizerDataContext.Host = Host;
                }
                return _PhaseVisualizerDataContext;
            }
        }

        public class CommandHandler : ICommand
        {
            private Action _action;
            private bool _canExecute;
            private Action<object> _actionParam;
            /// <summary>
            /// Wraps an action that receives the command parameter; _action stays null, so Execute
            /// falls through to this action.
            /// </summary>
            public CommandHandler(Action<object> action, bool canExecute = true)
            {
                _action = null;
                // Is not used in this one

                _actionParam = action;
                _canExecute = canExecute;
            }

            public CommandHandler(Action action, bool canExecute = true)
            {
                _action = action;
                _canExecute = canExecute;
            }

            public event EventHandler CanExecuteChanged;


            /// <summary>
            /// Setting this changes what CanExecute returns but raises no CanExecuteChanged.
            /// </summary>
            public bool CanBeExecuted
            {
                get
                {
                    return _canExecute;
                }
                set
                {
                    _canExecute = value;
                }
            }
            /// <summary>
            /// The parameter plays no part; the answer is the flag set at construction or through
            /// CanBeExecuted.
            /// </summary>
            public bool CanExecute(object parameter)
            {
                return _canExecute;
            }

            /// <summary>
            /// Each constructor sets only one of the two actions; with the parameterless form the
            /// command parameter is ignored.
            /// </summary>
            public void Execute(object parameter)
            {
                if (_action != null)
                    _action();
                else if (_actionParam != null)
                    _actionParam(parameter);

            }
            
            public void RemoveWarning()
            {
                if (CanExecuteChanged != null)
                    CanExecuteChanged.ToString();
            }
        }
        #endregion

    }
}
