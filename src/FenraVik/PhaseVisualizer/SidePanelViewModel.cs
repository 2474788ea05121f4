/*
 * Side-panel view model that lists the model's phases, lets the user search and tick them, and
 * shows only the ticked phases in model views. Initialize opens the model connection, builds the
 * commands and subscribes to model events. LoadPhases then fills OriginalPhaseCollection, and
 * FilteredPhaseCollection is what the list shows after search. Ticking phases runs
 * ShowSelectedPhase, which writes an OR filter of phase numbers under the model's macros folder,
 * and UpdateFilter applies it to views. When exactly one phase is ticked and ApplyOnNewParts is
 * on, newly inserted objects are put in that phase.
 */
using FenraVik.GenericViewer;
using Fusion;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Tekla.Structures.Filtering;
using Tekla.Structures.Filtering.Categories;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.TeklaStructuresInternal;
using Tekla.Structures.TeklaStructuresInternal.Filtering;

namespace FenraVik.PhaseVisualizer
{
    public class SidePanelViewModel : ViewModel
    {

        #region Proporties
        /// <summary>
        /// Model connection opened in Initialize; LoadPhases and ShowSelectedPhase use it, so they
        /// need Initialize to have run first.
        /// </summary>
        private Tekla.Structures.Model.Model _tsm;
        /// <summary>
        /// The view that last received the filter through selection; UpdateFilter falls back to it
        /// when no view is selected.
        /// </summary>
        private Tekla.Structures.Model.UI.View _lastView;
        private Tekla.Structures.Model.Events _events;

        private bool _allViews;
        public bool AllViews
        {
            get
            {
                return _allViews;
            }
            set
            {
                SetValue<bool>(ref _allViews, value);
                // SelectedView is the inverse of the same field, so its binding has to be
                // refreshed too.
                RaisePropertyChanged("SelectedView");
            }
        }

        private bool _applyOnNewParts;
        public bool ApplyOnNewParts
        {
            get
            {
                return _applyOnNewParts;
            }
            set
            {
                _applyOnNewParts = value;
                RaisePropertyChanged(nameof(ApplyOnNewParts));
            }
        }

        public bool ApplyOnNewPartsEnabled
        {
            // True only while exactly one phase is ticked, because ShowSelectedPhase sets
            // SelectedPhase to null otherwise and LoadPhases clears it.
            get { return SelectedPhase != null; }
            // The value is discarded; setting only raises the change notification.
            set
            {
                value.ToString();
                RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));
            }
        }

        /// <summary>
        /// What the list shows: the search result, or the whole OriginalPhaseCollection.
        /// </summary>
        private List<MyPhase> _filteredPhaseCollection;
        public List<MyPhase> FilteredPhaseCollection
        {
            get
            {
                return _filteredPhaseCollection;
            }

            set
            {
                SetValue<List<MyPhase>>(ref _filteredPhaseCollection, value);
            }
        }
        /// <summary>
        /// Every phase read by the last LoadPhases, in the order the model returned them.
        /// </summary>
        private List<MyPhase> _originalPhaseCollection;

        public List<MyPhase> OriginalPhaseCollection
        {
            get
            {
                return _originalPhaseCollection;
            }

            set
            {
                SetValue<List<MyPhase>>(ref _originalPhaseCollection, value);
            }
        }
        private ICommand _refreshAllCommand;
        public ICommand RefreshAllCommand
        {
            get
            {
                return _refreshAllCommand;
            }
            set
            {
                _refreshAllCommand = value;
            }
        }
        private ICommand _searchCommand;
        public ICommand SearchCommand
        {
            get
            {
                return _searchCommand;
            }
            set
            {
                _searchCommand = value;
            }
        }
        private string _SearchFilter;
        public string SearchFilter
        {
            get
            {
                return _SearchFilter;
            }
            set
            {
                // Filtering runs only when SetValue reports a change. Example: phases 3 "Steel"
                // and 12 "Deck" with the filter "1 3": "1" matches 12 and "3" matches 3, giving
                // [3, 12] after Distinct and OrderBy.
                if (SetValue<string>(ref _SearchFilter, value))
                {
                    List<MyPhase> filteredPhaseList = new List<MyPhase>();
                    // Each space-separated word is matched on its own; a phase that matches
                    // several words is listed once.
                    foreach (var item in _SearchFilter.Split(' ').Where(e => !string.IsNullOrEmpty(e)))
                        foreach (MyPhase source in OriginalPhaseCollection.Where(e => e.PhaseName.Contains(item) || e.PhaseNumber.ToString().Contains(item) || e.PhaseComment1.Contains(item)).ToList())
                            filteredPhaseList.Add(source);

                    // A filter with no words, or with no matches, shows the full original list in
                    // load order rather than sorted by number.
                    if (filteredPhaseList.Count() == 0)
                        FilteredPhaseCollection = OriginalPhaseCollection;
                    else
                        FilteredPhaseCollection = filteredPhaseList.Distinct().OrderBy(e => e.PhaseNumber).ToList();
                }

            }
        }
        /// <summary>
        /// Set only when exactly one phase is ticked; OnModelObjectChanged uses it as the target
        /// phase for new objects.
        /// </summary>
        private MyPhase _selectedPhase;
        public MyPhase SelectedPhase
        {
            get
            {
                return _selectedPhase;
            }
            set
            {
                SetValue<MyPhase>(ref _selectedPhase, value);
            }
        }


        /// <summary>
        /// Evaluated again on each enumeration, and only over the phases the search shows, so
        /// ticked phases hidden by the search are left out.
        /// </summary>
        public IEnumerable<MyPhase> SelectedPhases => FilteredPhaseCollection.Where(e => e.IsSelected);


        /// <summary>
        /// Inverse of AllViews over the same field; true means filters go to the selected views
        /// rather than to all views.
        /// </summary>
        public bool SelectedView
        {
            get
            {
                return !_allViews;
            }
            set
            {
                SetValue<bool>(ref _allViews, !value);
                RaisePropertyChanged(nameof(AllViews));
            }
        }
        private ICommand _selectionChangedCommand;
        public ICommand SelectionChangedCommand
        {
            get
            {
                return _selectionChangedCommand;
            }
            set
            {
                _selectionChangedCommand = value;
            }
        }
        private ICommand _showAllCommand;
        public ICommand ShowAllCommand
        {
            get
            {
                return _showAllCommand;
            }
            set
            {
                _showAllCommand = value;
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Loads the phases from the model
        /// </summary>
        public void LoadPhases()
        {
            // New MyPhase objects replace the old ones, so earlier ticks and the previous
            // SelectedPhase no longer apply; that is why SelectedPhase is cleared below.
            OriginalPhaseCollection = new List<MyPhase>();
            /*Read phases from model*/
            PhaseCollection phaseCollection = _tsm.GetPhases();
            SelectedPhase = null;
            /*Add phases to the collection*/
            if (phaseCollection != null)
            {
                foreach (Phase item in phaseCollection)
                {
                    MyPhase phase = new MyPhase() { PhaseName = item.PhaseName };
                    phase.PhaseNumber = item.PhaseNumber;

                    string counted = string.Empty;
                    item.GetUserProperty("COUNTED", ref counted);
                    string customBool = string.Empty;
                    item.GetUserProperty("CUST_BOOL_1", ref customBool);
                    string customString = string.Empty;
                    item.GetUserProperty("CUST_STR_1", ref customString);


                    // PhaseComment1 holds the COUNTED user property, which the search also
                    // matches.
                    phase.PhaseComment1 = counted;
                    OriginalPhaseCollection.Add(phase);
                }
            }
            // The shown list is a sorted copy, separate from OriginalPhaseCollection; with no
            // phase collection, both lists are empty.
            FilteredPhaseCollection = OriginalPhaseCollection.OrderBy(e => e.PhaseNumber).ToList();

            // SelectedPhase was cleared, so bound controls must re-read the enabled state.
            RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));
        }


        [CommandHandler]
        public void RefreshPhases(object parameter)
        {
            // Errors from reading the model are shown in a dialog instead of escaping the command.
            try
            {
                LoadPhases();
            }
            catch (System.Exception error)
            {
                this.Host.UI.ShowMessageDialog(error.ToString());
            }
        }
        /// <summary>
        /// THis will set all parts to the default view without a view filter
        /// </summary>
        /// <param name="parameter"></param>
        public void ShowAll(object parameter)
        {
            // Clear the view filter for all views in all-views mode, else for the selected views
            ModelViewEnumerator selectedViews = AllViews ? ViewHandler.GetAllViews() : ViewHandler.GetSelectedViews();
            // With no view selected in the model (and not all views), no filter is reset, though
            // ticks are still cleared and phases reloaded.
            if (selectedViews.Count > 0)
            {
                while (selectedViews.MoveNext())
                {
                    Tekla.Structures.Model.UI.View theView = selectedViews.Current;
                    theView.ViewFilter = "defaultFilter";
                    // Modify applies the defaultFilter name to the view in the model.
                    theView.Modify();
                }
            }

            // Clear phase selection on panelList, because we are showing all phases
            foreach (MyPhase phase in SelectedPhases)
            {
                if (!phase.IsSelected)
                    continue;

                // Ticks are cleared only on phases the search shows; LoadPhases below then
                // replaces every phase object anyway.
                phase.IsSelected = false;

            }

            try
            {
                LoadPhases();
            }
            catch (System.Exception error)
            {
                this.Host.UI.ShowMessageDialog(error.ToString());
            }
        }

        /// <summary>
        /// Phase visualizer part, this displays the selected phases.
        /// </summary>
        public void ShowSelectedPhase()
        {
            /*Create filter binary expression for view filter*/
            BinaryFilterExpressionCollection phaseFilterArray = new BinaryFilterExpressionCollection();

            // SelectedPhase is set only for a single tick; with none or several ticked it becomes
            // null, which makes ApplyOnNewPartsEnabled false.
            MyPhase selectedPhase = (SelectedPhases.Count() == 1 ? SelectedPhases.FirstOrDefault() : null);

            SelectedPhase = selectedPhase;
            RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));

            foreach (MyPhase item in SelectedPhases)
            {
                // One IS_EQUAL test on the assembly phase per ticked phase, joined by OR: ticking
                // phases 2 and 5 gives phase = 2 OR phase = 5. With nothing ticked, the collection
                // stays empty and is still written out.
                BinaryFilterExpression phaseFilterExpression = new BinaryFilterExpression(new AssemblyFilterExpressions.Phase(), StringOperatorType.IS_EQUAL, new StringConstantFilterExpression(item.PhaseNumber.ToString()));
                phaseFilterArray.Add(new BinaryFilterExpressionItem(phaseFilterExpression, BinaryFilterOperatorType.BOOLEAN_OR));
            }

            // The filter file goes to the model's macros folder under the name FilterName, the
            // same name UpdateFilter then puts on the views, so the two strings must match.
            string fullpath = Path.Combine(Path.Combine(_tsm.GetInfo().ModelPath, "macros"), "FilterName");

            FilterExpressionGeneratorFactory.CreateGenerator().Generate(phaseFilterArray, FilterExpressionFileType.OBJECT_GROUP_VIEW, fullpath);

            UpdateFilter("FilterName");

        }

        protected override void Initialize()
        {
            base.Initialize();
            // Creates the model connection that LoadPhases, ShowSelectedPhase and the event
            // handlers rely on.
            _tsm = new Tekla.Structures.Model.Model();
            RefreshAllCommand = new FenraVikViewModel.CommandHandler(() => RefreshPhases(null), true);
            ShowAllCommand = new FenraVikViewModel.CommandHandler(() => ShowAll(null), true);
            SelectionChangedCommand = new FenraVikViewModel.CommandHandler(ShowSelectedPhase, true);
            // The command parameter is cast to string and passed through the SearchFilter setter,
            // which does the filtering.
            SearchCommand = new FenraVikViewModel.CommandHandler(parameter => SearchFilter = (string)parameter, true);
            SelectedView = true;

            // Empty lists keep bindings, SearchFilter and SelectedPhases from meeting null before
            // the first LoadPhases.
            OriginalPhaseCollection = new List<MyPhase>();
            FilteredPhaseCollection = new List<MyPhase>();

            /*Listen to model changes*/
            _events = new Tekla.Structures.Model.Events();
            _events.ModelObjectChanged += OnModelObjectChanged;
            _events.ModelUnloading += OnModelUnloading;
            // The handlers run on model events only after Register.
            _events.Register();
        }

        /// <summary>
        /// Applies the view filter to all views, or to the selected views, the last used view or the first view.
        /// </summary>
        /// <param name="filterName"></param>
        private void UpdateFilter(string filterName)
        {
            ModelViewEnumerator views;
            if (AllViews)
            {
                views = ViewHandler.GetAllViews();
                if (views.Count <= 0)
                    return;

                while (views.MoveNext())
                {
                    Tekla.Structures.Model.UI.View theView = views.Current;
                    theView.ViewFilter = filterName;
                    theView.Modify();
                }
                return;
            }

            views = ViewHandler.GetSelectedViews();
            if (views.Count > 0)
            {
                while (views.MoveNext())
                {
                    Tekla.Structures.Model.UI.View theView = views.Current;
                    theView.ViewFilter = filterName;
                    theView.Modify();
                    // Remembers the view, so a later call with nothing selected can reuse it.
                    _lastView = theView;
                }
                return;
            }

            // Select reloads the remembered view from the model; if that fails, the first listed
            // view is used instead.
            if (_lastView != null && _lastView.Select())
            {
                _lastView.ViewFilter = filterName;
                _lastView.Modify();
                return;
            }

            views = ViewHandler.GetAllViews();
            if (views.Count <= 0)
                return;

            // Only the first view is filtered here, and it becomes the new fallback view.
            views.MoveNext();
            Tekla.Structures.Model.UI.View firstView = views.Current;
            firstView.ViewFilter = filterName;
            firstView.Modify();
            _lastView = firstView;
        }

        /// <summary>
        /// Puts newly created objects in the selected phase.
        /// </summary>
        /// <param name="changes"></param>
        private void OnModelObjectChanged(List<ChangeData> changes)
        {
            // Acts only when exactly one phase is ticked and the option is on; otherwise changes
            // are ignored.
            if (SelectedPhase == null || !ApplyOnNewParts)
                return;

            // Only inserted objects are moved; modified or deleted ones are left as they are.
            foreach (ChangeData change in changes.Where(e => e.Type == ChangeData.ChangeTypeEnum.OBJECT_INSERT))
            {
                Phase phase = new Phase(SelectedPhase.PhaseNumber);
                // Loads the phase by its number from the model before it is assigned to the new
                // object.
                phase.Select();
                change.Object.SetPhase(phase);
            }
        }

        private void OnModelUnloading()
        {
            SelectedPhase = null;
            // Both lists point at one empty list until LoadPhases runs for the next model.
            OriginalPhaseCollection = new List<MyPhase>();
            FilteredPhaseCollection = OriginalPhaseCollection;
            RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));
        }
        #endregion
    }
}
