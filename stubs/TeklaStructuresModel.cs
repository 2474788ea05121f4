// Stand-in for the Tekla Structures Open API (namespaces Tekla.Structures and Tekla.Structures.Model).
// Tekla Structures is a CAD host that cannot run here: this is a plain in-memory model with a real folder
// on disk, written from FenraVik's calls. It holds the members FenraVik calls, plus the few that the
// host's side (the example and the tests) uses: ModelHandler.Open/Close/Exit, Assembly.SetMainPart/Add,
// ModelObject.SetReportProperty and ModelObject.GetPhase.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tekla.Structures.Model.UI;

namespace Tekla.Structures
{
    public class Identifier
    {
        public int ID { get; set; }
    }

    public enum TeklaStructuresDatabaseTypeEnum
    {
        PART
    }
}

namespace Tekla.Structures.Model
{
    /// <summary>
    /// Host side: opens and closes the one model. Each model folder keeps its content in memory, so a new
    /// folder is a clean model and reopening a folder brings its content back. The listeners stay with the
    /// host, whichever model is open.
    /// </summary>
    public static class ModelHandler
    {
        private static readonly Dictionary<string, ModelData> Models = new Dictionary<string, ModelData>();
        internal static readonly List<Events> Listeners = new List<Events>();
        private static ModelData _current;

        internal static ModelData Current => _current ?? throw new InvalidOperationException("No model is open.");

        /// <summary>Closes the open model, opens the one in the given folder and raises ModelLoad.</summary>
        public static void Open(string modelPath)
        {
            Close();
            modelPath = Path.GetFullPath(modelPath);
            Directory.CreateDirectory(modelPath);
            if (!Models.TryGetValue(modelPath, out _current))
                Models[modelPath] = _current = new ModelData { Path = modelPath };
            Raise(listener => listener.OnModelLoad());
        }

        /// <summary>Raises ModelUnloading, then leaves no model open.</summary>
        public static void Close()
        {
            if (_current == null)
                return;
            Raise(listener => listener.OnModelUnloading());
            _current = null;
        }

        /// <summary>Ends the Tekla session as Tekla's exit does: closes the model and drops every listener.</summary>
        public static void Exit()
        {
            Close();
            Listeners.Clear();
        }

        /// <summary>Raises an event to a copy of the listeners, so a handler may register another.</summary>
        internal static void Raise(Action<Events> raise)
        {
            foreach (var listener in Listeners.ToList())
                raise(listener);
        }
    }

    internal class ModelData
    {
        public string Path;
        public int LastId;
        public readonly List<ModelObject> Objects = new List<ModelObject>();
        public readonly List<Phase> Phases = new List<Phase>();
        public readonly List<View> Views = new List<View>();
        public List<ModelObject> Selection = new List<ModelObject>();
        public List<View> SelectedViews = new List<View>();
    }

    public class Model
    {
        public ModelInfo GetInfo() => new ModelInfo { ModelPath = ModelHandler.Current.Path };

        public ModelObjectSelector GetModelObjectSelector() => new ModelObjectSelector();

        public PhaseCollection GetPhases() => new PhaseCollection(ModelHandler.Current.Phases);
    }

    public class ModelInfo
    {
        public string ModelPath { get; set; }
    }

    public class ModelObjectSelector
    {
        public ModelObjectEnumerator GetAllObjects() => new ModelObjectEnumerator(ModelHandler.Current.Objects);
    }

    public class ModelObjectEnumerator : IEnumerator, IEnumerable
    {
        private readonly List<ModelObject> _objects;
        private int _index = -1;

        internal ModelObjectEnumerator(IEnumerable<ModelObject> objects)
        {
            _objects = objects.ToList();
        }

        /// <summary>The stand-in model holds no instances, so this changes nothing.</summary>
        public bool SelectInstances { get; set; } = true;

        public ModelObject Current => _objects[_index];

        object IEnumerator.Current => Current;

        public int GetSize() => _objects.Count;

        public bool MoveNext() => ++_index < _objects.Count;

        public void Reset() => _index = -1;

        public IEnumerator GetEnumerator() => this;
    }

    public abstract class ModelObject
    {
        private readonly Dictionary<string, object> _userProperties = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _reportProperties = new Dictionary<string, string>();
        private int _phaseNumber;

        public Identifier Identifier { get; } = new Identifier();

        /// <summary>Adds the object to the open model and raises ModelObjectChanged with OBJECT_INSERT.</summary>
        public virtual bool Insert()
        {
            var model = ModelHandler.Current;
            Identifier.ID = ++model.LastId;
            model.Objects.Add(this);
            var changes = new List<ChangeData> { new ChangeData(this, ChangeData.ChangeTypeEnum.OBJECT_INSERT) };
            ModelHandler.Raise(listener => listener.OnModelObjectChanged(changes));
            return true;
        }

        public virtual bool Select() => ModelHandler.Current.Objects.Contains(this);

        public bool Modify() => Select();

        public bool SetUserProperty(string name, string value) => SetUserProperty(name, (object)value);

        public bool SetUserProperty(string name, int value) => SetUserProperty(name, (object)value);

        public bool SetUserProperty(string name, double value) => SetUserProperty(name, (object)value);

        public bool GetUserProperty(string name, ref string value) => GetUserProperty<string>(name, ref value);

        public bool GetUserProperty(string name, ref int value) => GetUserProperty<int>(name, ref value);

        public bool GetStringUserProperties(ref Hashtable values) => GetUserProperties<string>(values);

        public bool GetIntegerUserProperties(ref Hashtable values) => GetUserProperties<int>(values);

        public bool GetDoubleUserProperties(ref Hashtable values) => GetUserProperties<double>(values);

        /// <summary>Host side: the position strings (POS, POSITION) that numbering gives the object.</summary>
        public void SetReportProperty(string name, string value) => _reportProperties[name] = value;

        public bool GetReportProperty(string name, ref string value)
        {
            if (!_reportProperties.TryGetValue(name, out var stored))
                return false;
            value = stored;
            return true;
        }

        public virtual bool GetReportProperty(string name, ref int value) => false;

        public bool SetPhase(Phase phase)
        {
            _phaseNumber = phase.PhaseNumber;
            return true;
        }

        /// <summary>Host side: reads back the phase the object is in.</summary>
        public bool GetPhase(out Phase phase)
        {
            phase = new Phase(_phaseNumber);
            return phase.Select();
        }

        private bool SetUserProperty(string name, object value)
        {
            _userProperties[name] = value;
            return true;
        }

        private bool GetUserProperty<T>(string name, ref T value)
        {
            if (!(_userProperties.TryGetValue(name, out var stored) && stored is T typed))
                return false;
            value = typed;
            return true;
        }

        private bool GetUserProperties<T>(Hashtable values)
        {
            foreach (var property in _userProperties.Where(p => p.Value is T))
                values[property.Key] = property.Value;
            return true;
        }
    }

    public abstract class Part : ModelObject
    {
        internal Assembly Assembly;

        public string Name { get; set; }
        public Profile Profile { get; set; } = new Profile();
        public Material Material { get; set; } = new Material();
        public string Finish { get; set; }
        public string Class { get; set; }

        public Assembly GetAssembly() => Assembly;
    }

    public class Beam : Part
    {
    }

    public abstract class Reinforcement : ModelObject
    {
        public string Name { get; set; }
        public Material Material { get; set; } = new Material();
        public int Class { get; set; }
    }

    public class SingleRebar : Reinforcement
    {
    }

    public class Profile
    {
        public string ProfileString { get; set; }
    }

    public class Material
    {
        public string MaterialString { get; set; }
    }

    public class Assembly : ModelObject
    {
        private readonly List<Part> _secondaries = new List<Part>();
        private readonly List<Assembly> _subAssemblies = new List<Assembly>();
        private Part _mainPart;
        private Assembly _parent;

        public string Name { get; set; }

        public ModelObject GetMainPart() => _mainPart;

        public ArrayList GetSecondaries() => new ArrayList(_secondaries);

        public ArrayList GetSubAssemblies() => new ArrayList(_subAssemblies);

        public Assembly GetAssembly() => _parent;

        /// <summary>HIERARCHY_LEVEL is the assembly's depth: 0 for a top-level assembly.</summary>
        public override bool GetReportProperty(string name, ref int value)
        {
            if (name != "HIERARCHY_LEVEL")
                return false;
            value = 0;
            for (var parent = _parent; parent != null; parent = parent._parent)
                value++;
            return true;
        }

        /// <summary>Host side.</summary>
        public void SetMainPart(Part part)
        {
            _mainPart = part;
            part.Assembly = this;
        }

        /// <summary>Host side: adds a secondary part.</summary>
        public void Add(Part part)
        {
            _secondaries.Add(part);
            part.Assembly = this;
        }

        /// <summary>Host side: adds a sub-assembly.</summary>
        public void Add(Assembly assembly)
        {
            _subAssemblies.Add(assembly);
            assembly._parent = this;
        }
    }

    /// <summary>A phase lives in the model's phase list, not among its objects.</summary>
    public class Phase : ModelObject
    {
        public Phase()
        {
        }

        public Phase(int phaseNumber)
        {
            PhaseNumber = phaseNumber;
        }

        public int PhaseNumber { get; set; }
        public string PhaseName { get; set; }

        public override bool Insert()
        {
            ModelHandler.Current.Phases.Add(this);
            return true;
        }

        /// <summary>Loads the name of the model's phase with this number.</summary>
        public override bool Select()
        {
            var stored = ModelHandler.Current.Phases.FirstOrDefault(p => p.PhaseNumber == PhaseNumber);
            if (stored == null)
                return false;
            PhaseName = stored.PhaseName;
            return true;
        }
    }

    public class PhaseCollection : List<Phase>
    {
        internal PhaseCollection(IEnumerable<Phase> phases) : base(phases)
        {
        }
    }

    public class ChangeData
    {
        public enum ChangeTypeEnum
        {
            OBJECT_INSERT
        }

        internal ChangeData(ModelObject modelObject, ChangeTypeEnum type)
        {
            Object = modelObject;
            Type = type;
        }

        public ModelObject Object { get; }
        public ChangeTypeEnum Type { get; }
    }

    /// <summary>The stand-in raises every event synchronously, on the thread that caused it.</summary>
    public class Events
    {
        public event Action SelectionChange;
        public event Action<List<ChangeData>> ModelObjectChanged;
        public event Action ModelLoad;
        public event Action ModelUnloading;

        /// <summary>Puts the listener on the host: it hears every model opened from now on.</summary>
        public void Register() => ModelHandler.Listeners.Add(this);

        internal void OnSelectionChange() => SelectionChange?.Invoke();
        internal void OnModelObjectChanged(List<ChangeData> changes) => ModelObjectChanged?.Invoke(changes);
        internal void OnModelLoad() => ModelLoad?.Invoke();
        internal void OnModelUnloading() => ModelUnloading?.Invoke();
    }
}
