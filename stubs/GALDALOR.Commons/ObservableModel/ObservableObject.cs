// Stands in for the maker's GALDALOR.Commons.ObservableModel.ObservableObject (value store, validation, undo and dirty tracking).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using GALDALOR.Commons.ComponentModel;
using GALDALOR.Commons.ObservableModel.UndoRedo;

namespace GALDALOR.Commons.ObservableModel
{
    public abstract class ObservableObject : INotifyPropertyChanged, ISupportInitialize, IEditableObject
    {
        protected const PropertyMetadataOptions VisibleProperty = PropertyMetadataOptions.None;
        protected const PropertyMetadataOptions OptionalProperty = PropertyMetadataOptions.None;

        private static readonly Dictionary<KeyValuePair<Type, ObservableProperty>, bool> UndoableCache = new Dictionary<KeyValuePair<Type, ObservableProperty>, bool>();
        private Dictionary<ObservableProperty, object> _values = new Dictionary<ObservableProperty, object>();
        private Dictionary<ObservableProperty, object> _committed;
        private IUndoRedoService _editUndo;
        private Dictionary<ObservableProperty, List<ValidationResult>> _validation = new Dictionary<ObservableProperty, List<ValidationResult>>();
        private int _initCount;
        private bool _deferredInit;
        private int _suspendCount;

        protected ObservableObject()
        {
            UniqueID = Guid.NewGuid();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid UniqueID { get; set; }

        protected virtual Guid ServiceLifetimeID
        {
            get { return UniqueID; }
        }

        /// <summary>True inside BeginInit/EndInit, and for a root just read from a file until its next EndInit.</summary>
        public bool IsInitializing
        {
            get { return _initCount > 0 || _deferredInit; }
        }

        /// <summary>True while this object or one of its relational ancestors initializes: no validation, undo or dirty mark.</summary>
        internal virtual bool IsTreeInitializing
        {
            get { return IsInitializing; }
        }

        /// <summary>Set while a file is read: the object reaches its services through the root being read.</summary>
        internal ObservableObject LoadingRoot { get; set; }

        internal void DeferInit()
        {
            _deferredInit = true;
        }

        internal bool IsUndoSuspended
        {
            get { return _suspendCount > 0; }
        }

        protected static ObservableProperty<TValue> Register<TOwner, TValue>(Expression<Func<TOwner, TValue>> property, TValue defaultValue = default(TValue),
            PropertyMetadataOptions options = PropertyMetadataOptions.None, ValidateValueCallback<TOwner, TValue> validateValue = null,
            PropertyChangedCallback<TOwner> propertyChanged = null, CoerceValueCallback<TOwner, TValue> coerceValue = null) where TOwner : ObservableObject
        {
            return ObservableProperty.Create(property, defaultValue, options, validateValue, propertyChanged, null, coerceValue);
        }

        public TValue GetValue<TValue>(ObservableProperty<TValue> property)
        {
            return (TValue)GetValue((ObservableProperty)property);
        }

        public object GetValue(ObservableProperty property)
        {
            object value;
            return _values.TryGetValue(property, out value) ? value : property.DefaultValueObject;
        }

        /// <summary>The value before the edit in progress (IEditableObject), else the stored value.</summary>
        public TValue GetCommittedValue<TValue>(ObservableProperty<TValue> property)
        {
            object value;
            if (_committed == null)
            {
                return GetValue(property);
            }
            return _committed.TryGetValue(property, out value) ? (TValue)value : (TValue)property.DefaultValueObject;
        }

        public void SetValue<TValue>(ObservableProperty<TValue> property, TValue value)
        {
            SetValue((ObservableProperty)property, value);
        }

        public void SetValue(ObservableProperty property, object value)
        {
            value = property.Coerce(this, value);
            var oldValue = GetValue(property);
            if (Equals(oldValue, value))
            {
                return;
            }
            if (!IsTreeInitializing)
            {
                RunValidation(property, value);
            }
            StoreValue(property, value);
            property.RunChanged(this, new ObservablePropertyChangedEventArgs(property, oldValue, value));
            OnValueChanged(property, oldValue, value);
        }

        /// <summary>Stores without coercion, validation or callbacks (raw copies, cancelled edits, relational lists read from file).</summary>
        internal void StoreValue(ObservableProperty property, object value)
        {
            _values[property] = value;
            OnValueStored(value);
            RaisePropertyChanged(property.Name);
        }

        internal virtual void OnValueStored(object value)
        {
        }

        private void OnValueChanged(ObservableProperty property, object oldValue, object newValue)
        {
            if (IsTreeInitializing)
            {
                return;
            }
            var undoable = IsUndoable(property);
            if (undoable && !IsUndoSuspended)
            {
                var undo = GetService<IUndoRedoService>() as UndoRedoService;
                if (undo != null)
                {
                    undo.RecordPropertyChange(this, property, oldValue, newValue);
                }
            }
            if (undoable || property.HasOption(PropertyMetadataOptions.LinkToDirtyFlag | PropertyMetadataOptions.NotifyModelChanged))
            {
                OnModelDirty();
            }
        }

        /// <summary>
        /// A change is undoable (and journaled) when the property is not IsNotUndoable and either is shown to the user
        /// (not [Browsable(false)]) or asks for it (NotifyUndoRedoStack, SupportUndo, Undoable).
        /// </summary>
        private bool IsUndoable(ObservableProperty property)
        {
            var key = new KeyValuePair<Type, ObservableProperty>(GetType(), property);
            bool result;
            lock (UndoableCache)
            {
                if (UndoableCache.TryGetValue(key, out result))
                {
                    return result;
                }
            }
            result = ComputeUndoable(property);
            lock (UndoableCache)
            {
                UndoableCache[key] = result;
            }
            return result;
        }

        private bool ComputeUndoable(ObservableProperty property)
        {
            if (property.HasOption(PropertyMetadataOptions.IsNotUndoable))
            {
                return false;
            }
            if (property.HasOption(PropertyMetadataOptions.NotifyUndoRedoStack | PropertyMetadataOptions.SupportUndo | PropertyMetadataOptions.Undoable))
            {
                return true;
            }
            var info = GetType().GetProperties().FirstOrDefault(p => p.Name == property.Name);
            var browsable = info == null ? null : info.GetCustomAttributes(typeof(BrowsableAttribute), true).OfType<BrowsableAttribute>().FirstOrDefault();
            return browsable == null || browsable.Browsable;
        }

        internal virtual void OnModelDirty()
        {
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public void InvalidateProperty(ObservableProperty property)
        {
            RaisePropertyChanged(property.Name);
        }

        public void ValidateProperty<TValue>(ObservableProperty<TValue> property, TValue value)
        {
            RunValidation(property, value);
        }

        private void RunValidation(ObservableProperty property, object value)
        {
            var args = new ValidationArgs(property);
            property.RunValidation(this, value, args);
            var hadResults = _validation.ContainsKey(property);
            var results = args.Results.ToList();
            if (results.Count == 0)
            {
                _validation.Remove(property);
            }
            else
            {
                _validation[property] = results;
            }
            if (hadResults || results.Count > 0)
            {
                RaisePropertyChanged("HasError");
                RaisePropertyChanged("HasWarning");
            }
        }

        public virtual bool HasError
        {
            get { return Errors.Any(); }
        }

        public virtual bool HasWarning
        {
            get { return Warnings.Any(); }
        }

        public IEnumerable<ValidationResult> Errors
        {
            get { return _validation.Values.SelectMany(x => x).Where(x => x.IsError).ToList(); }
        }

        public IEnumerable<ValidationResult> Warnings
        {
            get { return _validation.Values.SelectMany(x => x).Where(x => !x.IsError).ToList(); }
        }

        /// <summary>Runs every validator against the current values.</summary>
        public virtual void Validate()
        {
            foreach (var property in ObservableProperty.GetProperties(GetType()))
            {
                RunValidation(property, GetValue(property));
            }
        }

        public T GetService<T>()
        {
            var container = ServiceContainer.Current;
            if (container == null)
            {
                return default(T);
            }
            return container.TryResolve<T>(LoadingRoot != null && LoadingRoot != this ? LoadingRoot.ServiceLifetimeID : ServiceLifetimeID);
        }

        /// <summary>Stops recording undo for this object and, while it lasts, for its job's undo service.</summary>
        public IDisposable SuspendUndo()
        {
            _suspendCount++;
            var service = GetService<IUndoRedoService>() as UndoRedoService;
            var suspended = service == null ? null : service.Suspend();
            return new DisposeAction(() =>
            {
                _suspendCount--;
                if (suspended != null)
                {
                    suspended.Dispose();
                }
            });
        }

        public UndoTransactionScope BeginUndoScope(Expression<Action> command, string description = null)
        {
            var undo = GetService<IUndoRedoService>();
            var builder = GetService<Scripting.IScriptBuilder>() as Scripting.JavaScriptBuilder;
            var script = command == null || builder == null ? null : builder.BuildCallStatement(command);
            return new UndoTransactionScope(undo, new UndoDescription(script, description));
        }

        public void BeginInit()
        {
            _initCount++;
        }

        public void EndInit()
        {
            if (_initCount > 0)
            {
                _initCount--;
            }
            if (_initCount == 0)
            {
                _deferredInit = false;
            }
        }

        protected void Activate()
        {
        }

        /// <summary>Starts an edit: committed values are kept and the changes form one undo transaction.</summary>
        public void BeginEdit()
        {
            if (_committed != null)
            {
                return;
            }
            _committed = new Dictionary<ObservableProperty, object>(_values);
            _editUndo = GetService<IUndoRedoService>();
            if (_editUndo != null)
            {
                _editUndo.BeginUndoTransaction(new UndoDescription(null, "Edit"));
            }
        }

        public void EndEdit()
        {
            if (_committed == null)
            {
                return;
            }
            _committed = null;
            if (_editUndo != null)
            {
                _editUndo.EndUndoTransaction();
            }
            _editUndo = null;
        }

        /// <summary>Rolls the edit back: recorded changes through undo, the rest by restoring the committed values.</summary>
        public void CancelEdit()
        {
            if (_committed == null)
            {
                return;
            }
            var committed = _committed;
            _committed = null;
            if (_editUndo != null)
            {
                _editUndo.CancelUndoTransaction();
            }
            _editUndo = null;
            foreach (var property in _values.Keys.Union(committed.Keys).ToList())
            {
                object value;
                if (!committed.TryGetValue(property, out value))
                {
                    value = property.DefaultValueObject;
                }
                if (!Equals(GetValue(property), value))
                {
                    StoreValue(property, value);
                }
            }
        }

        /// <summary>Deep copy through the XML form.</summary>
        public object Clone()
        {
            return Serialization.XmlObjectSerializer.CloneObject(this);
        }

        internal IEnumerable<KeyValuePair<ObservableProperty, object>> StoredValues
        {
            get { return _values; }
        }

        internal sealed class DisposeAction : IDisposable
        {
            private Action _action;

            public DisposeAction(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                var action = _action;
                _action = null;
                if (action != null)
                {
                    action();
                }
            }
        }
    }
}
