using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using cs_net_lib.Loc;
using Fusion;
using Tekla.Structures.Dialog;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Assembly = Tekla.Structures.Model.Assembly;
using ModelObjectSelector = Tekla.Structures.Model.UI.ModelObjectSelector;

namespace FenraVik.AssemblyViewer
{
    /// <summary>
    /// Класс для отоброжения в TreeViewItem
    /// </summary>
    public class ViewerModelObject : ViewModel
    {
        /// <summary>
        /// Модель сборки
        /// </summary>
        public Assembly Assembly { get; set; }

        /// <summary>
        /// Уровень иерархии сборки,
        /// нужно для отступов в TreeViewItem и подсчета кол-во вложенных сборок
        /// </summary>
        public int HierarchyLevel { get; set; }

        /// <summary>
        /// Раскрыт ли TreeViewItem
        /// </summary>
        public bool IsExpanded { get; set; }

        /// <summary>
        /// Выбрана ли сборка
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Id главное детали
        /// </summary>
        public int MainPart { get; set; }

        /// <summary>
        /// Имя сборки (с номером)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Позиция сборки
        /// </summary>
        public string ObjectPos { get; set; }

        /// <summary>
        /// Модель детали
        /// </summary>
        public Part Part { get; set; }
    }

    /// <summary>
    /// Модель представления главной формы
    /// Инфа по сборке (название, позиция, уровень в иерархии),
    /// Кол-во вложенных сборок
    /// Отображение иерархии (TreeView)
    /// </summary>
    public class AssemblyViewerViewModel : ViewModel
    {
        #region Fields

        /// <summary>
        /// Элемент уровня
        /// </summary>
        private string _assemblyLevel;

        /// <summary>
        /// Элемент имени сборки (или детали)
        /// </summary>
        private string _assemblyName;

        /// <summary>
        /// Элемент позиции сборки (или детали)
        /// </summary>
        private string _assemblyPosition;

        /// <summary>
        /// Элемент кол-ва вложенных сборок
        /// </summary>
        private int _countAssemblies;

        /// <summary>
        /// Элемент директории
        /// </summary>
        private List<ViewerModelObject> _directoryItems;

        /// <summary>
        /// Сборка, по которой последний раз строилась иерархия
        /// </summary>
        private Assembly _assembly;

        /// <summary>
        /// Элемент левой скобки
        /// </summary>
        private string _leftParenthesis;

        /// <summary>
        /// События модели Tekla
        /// </summary>
        private Events _events;

        /// <summary>
        /// Текущая сборка
        /// </summary>
        private Assembly _currentAssembly;

        /// <summary>
        /// Текущий выбранный элемент (при нажатии в TreeView)
        /// </summary>
        private ViewerModelObject _selectedItem;

        /// <summary>
        /// Флаг того, что выбирать объекты в модели сейчас нельзя.
        /// Ставится на время обработки события выбора в модели
        /// </summary>
        private bool _isSelectDisable;

        /// <summary>
        /// Ассамблеи на всю высоту
        /// </summary>
        private List<Assembly> _parentAssemblies = new List<Assembly>();

        /// <summary>
        /// Флаг того, что выбор пришел из события выбора в модели.
        /// Если он установлен, иерархия строится заново
        /// </summary>
        private bool _isSelect = true;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public AssemblyViewerViewModel()
        {
            // Subscribes to model selection changes for the lifetime of this view model; the
            // handler runs on every selection change in the model.
            RegisterEvents();
        }

        #region Properties

        /// <summary>
        /// Элемент уровня
        /// </summary>
        public string AssemblyLevel
        {
            get { return _assemblyLevel; }
            set { SetValue(ref _assemblyLevel, value, () => AssemblyLevel); }
        }

        /// <summary>
        /// Элемент имени сборки (или детали)
        /// </summary>
        public string AssemblyName
        {
            get { return _assemblyName; }
            set { SetValue(ref _assemblyName, value, () => AssemblyName); }
        }

        /// <summary>
        /// Элемент позиции сборки (или детали)
        /// </summary>
        public string AssemblyPosition
        {
            get { return _assemblyPosition; }
            set { SetValue(ref _assemblyPosition, value, () => AssemblyPosition); }
        }

        /// <summary>
        /// Элемент кол-ва вложенных сборок
        /// </summary>
        public int CountAssemblies
        {
            get { return _countAssemblies; }
            set { SetValue(ref _countAssemblies, value, () => CountAssemblies); }
        }

        /// <summary>
        /// Элемент директории
        /// </summary>
        public List<ViewerModelObject> DirectoryItems
        {
            get { return _directoryItems; }
            set { SetValue(ref _directoryItems, value, () => DirectoryItems); }
        }

        /// <summary>
        /// Элемент левой скобки
        /// </summary>
        public string LeftParenthesis
        {
            get { return _leftParenthesis; }
            set { SetValue(ref _leftParenthesis, value, () => LeftParenthesis); }
        }

        /// <summary>
        /// Текущий выбранный элемент (при нажатии в TreeView)
        /// </summary>
        public ViewerModelObject SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // The labels are switched only when the selection actually changes; setting the
                // same item again leaves them as they are.
                if (SetValue(ref _selectedItem, value, () => SelectedItem))
                {
                    // Если это сборка
                    if (_selectedItem.Assembly != null)
                    {
                        SelectInModel(_selectedItem.Assembly);
                        AssemblyName = Localization.GetText("STR_ASSEMBLY_NAME");
                        AssemblyPosition = Localization.GetText("STR_ASSEMBLY_POSITION");
                        AssemblyLevel = Localization.GetText("STR_ASSEMBLY_LEVEL");
                    }
                    // Если это деталь
                    if (_selectedItem.Part != null)
                    {
                        SelectInModel(_selectedItem.Part);
                        AssemblyName = Localization.GetText("STR_PART_INFO_NAME");
                        AssemblyPosition = Localization.GetText("STR_PART_INFO_POSITION");
                        AssemblyLevel = Localization.GetText("STR_PART_INFO_LAYER");
                    }
                }

                // Clearing the flag here ends the guard set in CheckSelect, because building the
                // tree assigns SelectedItem. Any later click in the tree selects in the model
                // again.
                _isSelectDisable = false;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Открытие справки по клику
        /// </summary>
        public void HelpRequested()
        {
            try
            {
                // The help path comes from the application resources, so a missing key passes null
                // to the help viewer; any failure is shown as a dialog rather than thrown.
                HelpViewer.DisplayHelpTopic((string)System.Windows.Application.Current.Resources["t6HelpPath"]);
            }
            catch (Exception ex)
            {
                Host.UI.ShowMessageDialog(ex.ToString());
            }
        }

        /// <summary>
        /// Выбрать какой либо объект в модели по клику по нему в списке
        /// </summary>
        /// <param name="modelObject"> Сборка или деталь </param>
        public void SelectInModel(ModelObject modelObject)
        {
            // While a model selection event is being handled, selecting from the tree is skipped,
            // so the tree cannot feed the same selection back into the model and trigger
            // CheckSelect again.
            if (_isSelectDisable)
            {
                return;
            }

            var modelSelector = new ModelObjectSelector();
            var arrayList = new ArrayList { modelObject };
            modelSelector.Select(arrayList);

            // A selection made from the tree must not rebuild the tree; CheckSelect sets the flag
            // back to true on the next model event.
            _isSelect = false;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Переводим текст при загрузки формы
        /// </summary>
        protected override void Initialize()
        {
            _assemblyName = Localization.GetText("STR_ASSEMBLY_NAME"); // Имя
            _assemblyPosition = Localization.GetText("STR_ASSEMBLY_POSITION"); // Позиция
            _assemblyLevel = Localization.GetText("STR_ASSEMBLY_LEVEL"); // Уровень
            // Fields are set directly rather than through the properties, so no change
            // notifications are raised before base initialization.
            _leftParenthesis = "(";

            base.Initialize();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Регистрирует сам класс в модели, устанавливает обработчик
        /// </summary>
        private void RegisterEvents()
        {
            _events = new Events();
            _events.SelectionChange += CheckSelect;
            _events.Register();
        }

        /// <summary>
        /// Прогоняет все Ассамблеи до верха модели, чтобы узнать где же они сидят
        /// </summary>
        /// <param name="assembly">Ассамблея, от которой идем вверх</param>
        private void FindAssemblies(Assembly assembly)
        {
            // Counted through the property, so the view is told; SelectionHandle resets it first.
            CountAssemblies++;

            // Если у сборки есть родительская сборка, то сохраняем ее и идем выше
            var parent = assembly.GetAssembly();
            if (parent != null)
            {
                // Parents are appended bottom-up, so the last element is always the topmost
                // assembly.
                _parentAssemblies.Add(parent);
                FindAssemblies(parent);
            }
        }

        /// <summary>
        /// Заполняет дерево объектами, входящими в сборку
        /// </summary>
        /// <param name="assembly">Сборка, по которой строится дерево</param>
        private void GetAssemblyHierarchy(Assembly assembly)
        {
            // Заполняем список (DirectoryItems). По найденной сборке
            var itemProvider = new ItemProvider(assembly);
            var items = itemProvider.DirectoryItems;

            // Переменная DirectoryItems (что отображается в TreeView) на свойство виджета,
            // чтобы после изменения виджет обновился
            DirectoryItems = items;
            // Selecting the first item also relabels the fields and selects it in the model,
            // unless the model-event guard is still set.
            SelectedItem = DirectoryItems.FirstOrDefault();

            // Cleared so that the rest of the same event does not rebuild the tree a second time.
            _isSelect = false;
        }

        /// <summary>
        /// Действия при изменении выбранных объектов в Tekla
        /// </summary>
        private void SelectionHandle(Assembly assembly)
        {
            // Если выбор пришел из модели, то строим дерево по выбранной сборке
            if (_isSelect)
            {
                GetAssemblyHierarchy(assembly);
                _assembly = assembly;
            }

            // Прогоняем все Ассамблеи до верха модели, чтобы узнать где же они сидят
            _parentAssemblies.Clear();
            _countAssemblies = 0;
            // Precondition: the list must be cleared first, since FindAssemblies only appends.
            FindAssemblies(assembly);

            // Если список Ассамблей не пуст, значит наша Ассамблея сидит в другой
            if (_parentAssemblies.Count > 0)
            {
                // Берем последнюю найденную (верхнюю) Ассамблею
                _currentAssembly = _parentAssemblies[_parentAssemblies.Count - 1];

                // Relies on _assembly having been set by an earlier rebuild: the tree's assembly must be
                // the selected one or one of the assemblies above it.
                var curAssemblyId = _assembly.Identifier.ID;

                // Если это не та Ассамблея, по которой построено дерево, сообщаем об этом
                if (curAssemblyId != assembly.Identifier.ID && _parentAssemblies.All(e => e.Identifier.ID != curAssemblyId))
                {
                    Host.UI.ShowMessageDialog("Something went wrong strange: 666266abyr7qkr0127fv");
                }

                // A nested assembly never rebuilds the tree here; only a top-level assembly
                // reaches the rebuild below.
                return;
            }

            // Если список Ассамблей пуст, значит наша Ассамблея сидит сверху
            _currentAssembly = assembly;
            var assemblyId = _assembly.Identifier.ID;

            // Если Ассамблея та же, по которой построено дерево, то список не обновляем
            if (assemblyId != _currentAssembly.Identifier.ID)
            {
                GetAssemblyHierarchy(_currentAssembly);
                _assembly = _currentAssembly;
            }
        }

        /// <summary>
        /// Вызывается при изменении выделения в Tekla
        /// </summary>
        /// <remarks>
        /// Логически так: пользователь выделяет объект в модели -> Event передает его в обработчик,
        /// если выбранный объект - Assembly -> переходим в метод SelectionHandle,
        /// если выбранный объект - деталь -> узнаем сборку детали -> переходим в метод SelectionHandle.
        /// На время обработки выбор объектов в модели из списка запрещается,
        /// чтобы выбор из списка не вызывал повторно этот обработчик
        /// </remarks>
        private void CheckSelect()
        {
            try
            {
                _isSelectDisable = true;
                // Marks the upcoming handling as model-driven so SelectionHandle rebuilds the
                // tree.
                _isSelect = true;
                var selector = new ModelObjectSelector();

                // Выбранное отдается методу Tree, однако если выбран не Assembly - детали надо возвращать Assembly
                var modelObjectEnumerator = selector.GetSelectedObjects();
                // Multi-selection is ignored entirely; the tree keeps showing the previous
                // hierarchy.
                if (modelObjectEnumerator.GetSize() >= 2) return;

                // Nothing selected: the tree is emptied.
                if (modelObjectEnumerator.GetSize() == 0)
                {
                    DirectoryItems = new List<ViewerModelObject>();
                    return;
                }

                while (modelObjectEnumerator.MoveNext())
                {
                    // Если это Ассамблея, то делаем все как выше написано
                    if (modelObjectEnumerator.Current is Assembly assembly)
                    {
                        SelectionHandle(assembly);
                        continue;
                    }

                    // Если это деталь, нужно получить ее Ассамблею для начала
                    var modelObject = modelObjectEnumerator.Current;
                    // Parts are handled by reflection: any selected object with a public
                    // GetAssembly method is treated as a part whose assembly is looked up.
                    var methodInfo = modelObject.GetType().GetMethod("GetAssembly", BindingFlags.Public | BindingFlags.Instance);

                    if (methodInfo == null)
                    {
                        continue;
                    }

                    // Конкретно Модель Ассамблеи
                    var partAssembly = methodInfo.Invoke(modelObject, null) as Assembly;

                    // Objects whose GetAssembly returns something other than an assembly are
                    // skipped.
                    if (partAssembly == null)
                    {
                        continue;
                    }

                    SelectionHandle(partAssembly);
                }
            }
            catch (Exception ex)
            {
                Host.UI.ShowMessageDialog(ex.ToString());
            }
            finally
            {
                // The guard ends with the event, also where no tree was built.
                _isSelectDisable = false;
            }
        }

        #endregion
    }
}
