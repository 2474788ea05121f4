/*
 * Drives a panel that lists rows built by a selectable GenericProperty from the open model, lets
 * the user search them, and turns the checked rows into a view filter. Initialize creates the
 * commands, hooks Tekla model events and loads the saved property choice through IniSettings.
 * RefreshAll asks the current property to build PartData rows from every model object, and
 * FilterParts narrows them by SearchFilter into FilteredParts. SelectionChanged writes a filter
 * file from the checked rows, applies it to one or all views and deletes it, while ShowAll resets
 * those views and clears the checks. When exactly one row is checked it is kept in
 * _onNewPartsData, and ModelChanged uses it for newly inserted objects if ApplyOnNewParts is on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Fusion;
using Tekla.Structures.Filtering;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.TeklaStructuresInternal.Filtering;
using MenuItem = System.Windows.Controls.MenuItem;
using Events = Tekla.Structures.Model.Events;

namespace FenraVik.GenericViewer
{
    public class GenericPanelViewModel : ViewModel
    {
        /// <summary>
        /// The property kinds the panel can switch between; order matters because the first entry
        /// is the fallback whenever a saved or requested id matches none.
        /// </summary>
        private readonly List<GenericProperty> _properties = new List<GenericProperty>
        {
            new PositionProperty(),
            new NameProperty(),
            new ProfileProperty(),
            new MaterialProperty(),
            new FinishProperty(),
            new NumericClassProperty(),
            new UserAttributeProperty()
        };
        
        /// <summary>
        /// Active property, set by InitializeProperties or SwitchProperty and used by every
        /// refresh, search and selection step.
        /// </summary>
        private GenericProperty _currentProperty;
        /// <summary>
        /// Unfiltered rows from the last RefreshAll; FilterParts always derives FilteredParts from
        /// this list.
        /// </summary>
        private List<PartData> _allParts = new List<PartData>();
        private bool _applyOnNewParts;
        /// <summary>
        /// The row checked when exactly one row is checked, else null; ModelChanged applies it to
        /// inserted objects, and each refresh or model load clears it.
        /// </summary>
        private PartData _onNewPartsData;
        private List<PartData> _filteredParts = new List<PartData>();
        private string _header = string.Empty;
        /// <summary>
        /// Last view that received a filter in selected-view mode, reused when no view is selected.
        /// </summary>
        private View _view;
        private Events _events;
        private bool _showInAllViews;
        private Model _model;
        private string _searchFilter = string.Empty;
        public bool ApplyOnNewParts
        {
            get => _applyOnNewParts;
            set
            {
                _applyOnNewParts = value;
                RaisePropertyChanged(nameof(ApplyOnNewParts));
            }
        }

        /// <summary>
        /// Derived from _onNewPartsData; code that changes that field raises this property's change
        /// notification itself.
        /// </summary>
        public bool ApplyOnNewPartsEnabled
        {
            get => _onNewPartsData != null;
            set
            {
                value.ToString();
                RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));
            }
        }

        /// <summary>
        /// Built afresh on each read: one menu item per property, all bound to
        /// SwitchPropertyCommand with the property's id as parameter.
        /// </summary>
        public IList<MenuItem> ContextMenu => _properties.Select(BuildContextMenu).ToList();
        public List<PartData> FilteredParts
        {
            get => _filteredParts;
            set
            {
                _filteredParts = value;
                RaisePropertyChanged(nameof(FilteredParts));
            }
        }

        public TabItem GenericTabPage { get; set; }

        public string Header
        {
            get => _header;
            set
            {
                _header = value;
                RaisePropertyChanged(nameof(Header));
            }
        }

        public ICommand RefreshAllCommand { get; set; }
        public ICommand SearchCommand { get; set; }

        /// <summary>
        /// Setting the search text refilters at once, so the list follows each edit without a
        /// separate command.
        /// </summary>
        public string SearchFilter
        {
            get => _searchFilter;
            set
            {
                _searchFilter = value;
                RaisePropertyChanged(nameof(SearchFilter));
                FilterParts();
            }
        }

        public ICommand SelectionChangedCommand { get; set; }
        public ICommand ShowAllCommand { get; set; }

        /// <summary>
        /// ShowInAllViews and ShowInSelectedView are inverse views of the one flag _showInAllViews,
        /// so each setter notifies both bindings.
        /// </summary>
        public bool ShowInAllViews
        {
            get => _showInAllViews;
            set
            {
                _showInAllViews = value;
                RaisePropertyChanged(nameof(ShowInAllViews));
                RaisePropertyChanged(nameof(ShowInSelectedView));
            }
        }

        public bool ShowInSelectedView
        {
            get => !_showInAllViews;
            set
            {
                _showInAllViews = !value;
                RaisePropertyChanged(nameof(ShowInAllViews));
                RaisePropertyChanged(nameof(ShowInSelectedView));
            }
        }

        public ICommand SwitchPropertyCommand { get; set; }

        /// <summary>
        /// Undoes the panel's filtering: resets the filter on all views or on the selected views
        /// depending on ShowInAllViews, unchecks every row, then reloads the rows; a refresh error
        /// is shown in a dialog instead of being thrown.
        /// </summary>
        public void ShowAll()
        {
            // Restore Filters
            var selectedViews = ShowInAllViews ? ViewHandler.GetAllViews() : ViewHandler.GetSelectedViews();
            if (selectedViews.Count > 0)
            {
                while (selectedViews.MoveNext())
                {
                    var selectedView = selectedViews.Current;
                    // All views get their filter reset where the filter went to all views, else the
                    // selected views.
                    selectedView.ViewFilter = "\\!All";
                    selectedView.Modify();
                }
            }

            // Restore Selection
            foreach (var partData in _allParts)
            {
                if (partData.IsSelected)
                {
                    partData.IsSelected = false;
                }
            }

            try
            {
                RefreshAll();
            }
            catch (Exception exception)
            {
                Host.UI.ShowMessageDialog(exception.ToString());
            }
        }

        /// <summary>
        /// Hooks object-change and model-load events so ModelChanged and ModelOpenedUpdated run on
        /// Tekla's callbacks; the row list stays empty until RefreshAll is invoked.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            _model = new Model();
            RefreshAllCommand = new FenraVikViewModel.CommandHandler(RefreshAll, true);
            ShowAllCommand = new FenraVikViewModel.CommandHandler(ShowAll, true);
            SelectionChangedCommand = new FenraVikViewModel.CommandHandler(SelectionChanged, true);
            SearchCommand = new FenraVikViewModel.CommandHandler(SetSearchFilter, true);
            SwitchPropertyCommand = new FenraVikViewModel.CommandHandler(SwitchProperty, true);
            _events = new Events();
            _events.ModelObjectChanged += ModelChanged;
            _events.ModelLoad += ModelOpenedUpdated;
            _events.Register();
            InitializeProperties();
        }

        private MenuItem BuildContextMenu(GenericProperty property)
        {
            return new MenuItem
            {
                Header = property.PropertyName,
                Command = SwitchPropertyCommand,
                CommandParameter = property.PropertyId
            };
        }

        /// <summary>
        /// Restores the saved property choice and builds Header from the property name, followed by
        /// ": " and the user attribute name when one is set, so name X with attribute Y gives "X:
        /// Y".
        /// </summary>
        private void InitializeProperties()
        {
            string userAttributeName;
            try
            {
                // LoadSettings returns defaults when no file exists; First below throws when the
                // stored id matches no listed property, which routes control to the catch.
                var settings = IniSettings.LoadSettings();

                // Determine what the current property is
                _currentProperty = _properties.First(p => p.PropertyId == settings.Setting.PropertyId);
                // The saved attribute name is passed on so the property resumes with the same
                // attribute.
                _currentProperty.Initialize(settings.Setting.UserAttributeName);
            }
            catch (Exception exception)
            {
                // No saved property, or an id that no property has: the first listed property.
                _currentProperty = _properties.First();
                _currentProperty.Initialize(string.Empty);
                exception.ToString();
            }

            userAttributeName = _currentProperty.UserAttributeName;
            Header = _currentProperty.PropertyName +
                     (!string.IsNullOrWhiteSpace(userAttributeName) ? ": " + userAttributeName : string.Empty);
        }

        /// <summary>
        /// Rebuilds the rows from every object in the model, with SelectInstances turned off before
        /// the enumerator goes to GetParts; the single-row template is dropped because its row is
        /// not in the new list.
        /// </summary>
        private void RefreshAll()
        {
            var selectedObjects = _model.GetModelObjectSelector().GetAllObjects();
            selectedObjects.SelectInstances = false;

            _allParts = _currentProperty.GetParts(selectedObjects);
            _onNewPartsData = null;
            FilterParts();

            RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));
        }

        /// <summary>
        /// Empty or whitespace search text shows all rows as a copy of _allParts; otherwise the
        /// current property decides per row whether the text matches.
        /// </summary>
        private void FilterParts()
        {
            if (string.IsNullOrWhiteSpace(SearchFilter))
            {
                FilteredParts = new List<PartData>(_allParts);
            }
            else
            {
                FilteredParts = _allParts.Where(ContainsValue).ToList();
            }
        }

        /// <summary>
        /// Records a single checked row as the template for new objects, asks the current property
        /// for a filter over the checked rows, writes it as cs_filter.SDF in the model's LOAD
        /// folder, applies that name to the views and then deletes the file.
        /// </summary>
        private void SelectionChanged()
        {
            // Only visible rows count, so rows hidden by the search stay out of the filter even if
            // they are still checked.
            var selectedParts = FilteredParts.Where(p => p.IsSelected).ToList();
            PartData onlySelectedPart;
            if (selectedParts.Count == 1)
            {
                onlySelectedPart = FilteredParts.FirstOrDefault(p => p.IsSelected);
            }
            else
            {
                onlySelectedPart = null;
            }

            _onNewPartsData = onlySelectedPart;
            RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));

            var path = Path.Combine(Path.Combine(_model.GetInfo().ModelPath, "LOAD"), "cs_filter.SDF");
            var filterExpressionGenerator = FilterExpressionGeneratorFactory.CreateGenerator();
            filterExpressionGenerator.Generate(_currentProperty.GetPropertyFilter(selectedParts), FilterExpressionFileType.OBJECT_GROUP_VIEW, path);

            SetCurrentViewFilter("cs_filter.SDF");

            try
            {
                // The file is removed only after the views have been modified; a failed delete is
                // caught and ignored.
                File.Delete(path);
            }
            catch (Exception exception)
            {
                exception.ToString();
            }
        }

        /// <summary>
        /// In all-views mode every view gets the filter name. Otherwise every selected view gets it
        /// and the last one is remembered in _view; with no selection the remembered view is reused
        /// if its Select call succeeds, else the first view in the model's list is used and
        /// remembered.
        /// </summary>
        private void SetCurrentViewFilter(string classificationFileName)
        {
            var selectedViews = ViewHandler.GetSelectedViews();
            if (ShowInAllViews)
            {
                selectedViews = ViewHandler.GetAllViews();
                if (selectedViews.Count <= 0)
                {
                    return;
                }
                while (selectedViews.MoveNext())
                {
                    var view = selectedViews.Current;
                    view.ViewFilter = classificationFileName;
                    view.Modify();
                }
                return;
            }

            selectedViews = ViewHandler.GetSelectedViews();
            if (selectedViews.Count > 0)
            {
                while (selectedViews.MoveNext())
                {
                    var currentView = selectedViews.Current;
                    // ReSharper disable once PossibleNullReferenceException
                    currentView.ViewFilter = classificationFileName;
                    currentView.Modify();
                    _view = currentView;
                }
            }
            else if (_view != null && _view.Select())
            {
                _view.ViewFilter = classificationFileName;
                _view.Modify();
            }
            else
            {
                selectedViews = ViewHandler.GetAllViews();
                if (selectedViews.Count <= 0)
                {
                    return;
                }
                // In this fallback only the first view from the list takes the filter.
                selectedViews.MoveNext();

                var currentView = selectedViews.Current;
                // ReSharper disable once PossibleNullReferenceException
                currentView.ViewFilter = classificationFileName;
                currentView.Modify();
                _view = currentView;
            }
        }

        private void SetSearchFilter(object searchCriteria)
        {
            SearchFilter = (string)searchCriteria;
        }

        private void SwitchProperty(object property)
        {
            SwitchProperty(property as string);
        }

        /// <summary>
        /// Runs on Tekla's change event; only inserted objects are handled, and only when the
        /// option is on and one row is checked, each being passed with that row to the current
        /// property's UpdateOnChange.
        /// </summary>
        private void ModelChanged(List<ChangeData> changes)
        {
            if (ApplyOnNewParts && _onNewPartsData != null)
            {
                var changedObjects = changes.Where(c => c.Type == ChangeData.ChangeTypeEnum.OBJECT_INSERT);
                foreach (var c in changedObjects)
                {
                    _currentProperty.UpdateOnChange(c.Object, _onNewPartsData);
                }
            }
        }

        /// <summary>
        /// After a model is opened the property choice is reloaded and the list is emptied rather
        /// than rebuilt; FilteredParts then shares the same empty list object as _allParts until
        /// the next search or refresh replaces it.
        /// </summary>
        private void ModelOpenedUpdated()
        {
            InitializeProperties();

            _allParts.Clear();
            FilteredParts = _allParts;
            _onNewPartsData = null;

            RaisePropertyChanged(nameof(ApplyOnNewPartsEnabled));
        }

        private bool ContainsValue(PartData part)
        {
            return _currentProperty.ContainsValue(part, SearchFilter);
        }

        /// <summary>
        /// Ignores empty ids, and an unknown id falls back to the first property. The property is
        /// initialized with empty text rather than a saved attribute name; the id and whatever
        /// UserAttributeName it then reports are saved before the header is rebuilt and the rows
        /// reloaded.
        /// </summary>
        private void SwitchProperty(string propertyId)
        {
            if (!string.IsNullOrWhiteSpace(propertyId))
            {
                var newProperty = _properties.FirstOrDefault(p => p.PropertyId == propertyId);
                if (newProperty == null)
                {
                    newProperty = _properties.First(); // Set to default
                }

                newProperty.Initialize(string.Empty);

                IniSettings.SaveSettings(new IniSettings.SettingsContainer
                {
                    Setting = new IniSettings.SettingsContainer.PropertySetting
                    {
                        PropertyId = newProperty.PropertyId,
                        UserAttributeName = newProperty.UserAttributeName
                    }
                });

                _currentProperty = newProperty;

                Header = newProperty.PropertyName + (!string.IsNullOrWhiteSpace(newProperty.UserAttributeName)
                             ? ": " + newProperty.UserAttributeName
                             : string.Empty);
                RefreshAll();
            }
        }
    }
} 
