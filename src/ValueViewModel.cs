/*
 * Builds a view-model tree that lets a UI edit a value of a runtime type. Setting ValueType
 * rebuilds the list of candidate CompatibleTypes and selects the first one. That selection drives
 * the Is* flags, the data-template lookup and the SubFields generated by reflection. Collections
 * get child InputValueViewModel elements through a command, and each child's Value change is
 * re-raised as this instance's Value. Subclasses decide how property and field children are built,
 * and ValueLevel, compared with the shared MaxValueLevel, limits how deep the generation recurses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using System.Reflection;

namespace ObjectPresentation
{
    public abstract class ValueViewModel : BaseViewModel
    {
        #region Name
        string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            protected set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                    NotifyPropertyChanged("HasName");
                }
            }
        }
        /// <summary>
        /// Derived from Name, so the Name setter raises this notification alongside its own.
        /// </summary>
        public bool HasName { get { return !String.IsNullOrEmpty(Name); } }
        #endregion Name

        #region ValueType
        Type _valueType;
        public Type ValueType
        {
            get
            {
                return _valueType;
            }
            set
            {
                if (_valueType != value)
                {
                    var oldValue = _valueType;
                    _valueType = value;
                    OnValueTypeChanged(oldValue, _valueType);
                }
            }
        }
        /// <summary>
        /// A by-ref type such as Int32&amp; is unwrapped to Int32 and flagged with IsByRef. The
        /// field is written directly so the ValueType setter and this handler do not run a second
        /// time. The compatible-type list and the current selection are rebuilt before ValueType is
        /// announced.
        /// </summary>
        protected virtual void OnValueTypeChanged(Type oldValue, Type newValue)
        {
            IsByRef = false;
            if (newValue != null && newValue.IsByRef)
            {
                _valueType = newValue.GetElementType();
                IsByRef = true;
            }
            UpdateCompatibleTypes();
            NotifyPropertyChanged("ValueType");
        }
        #endregion ValueType

        #region Value
        protected object _value;
        public virtual object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Both sides are typed object, so this is reference comparison: assigning a
                // freshly boxed equal number still counts as a change and raises Value.
                if (_value != value)
                {
                    var oldValue = _value;
                    _value = value;
                    OnValueChanged(oldValue, _value);
                }
            }
        }
        protected virtual void OnValueChanged(object oldValue, object newValue)
        {
            NotifyPropertyChanged("Value");
        }
        /// <summary>
        /// When a subclass clears this flag, Value changes and removals of collection elements no
        /// longer raise this instance's Value notification.
        /// </summary>
        protected bool _needToNotifyOnValueChanged = true;
        /// <summary>
        /// Attached to each collection element's PropertyChanged in AddNewCollectionElement, so a
        /// child's edit shows up as a change of the parent's Value.
        /// </summary>
        protected virtual void NotifyOnValueChangedIfNeeded(object sender, PropertyChangedEventArgs e)
        {
            if (_needToNotifyOnValueChanged && e.PropertyName == "Value")
                NotifyPropertyChanged("Value");
        }
        #endregion Value

        #region IsByRef
        bool _isByRef = false;
        public bool IsByRef
        {
            get
            {
                return _isByRef;
            }
            protected set
            {
                if (_isByRef != value)
                {
                    _isByRef = value;
                    NotifyPropertyChanged("IsByRef");
                }
            }
        }
        #endregion IsByRef

        #region SubFields
        ObservableCollection<ValueViewModel> _subFields = null;
        /// <summary>
        /// Created lazily, so callers never see null.
        /// </summary>
        public ObservableCollection<ValueViewModel> SubFields { get { return _subFields ?? (_subFields = new ObservableCollection<ValueViewModel>()); } }
        /// <summary>
        /// A plain collection count with no change tracking of its own;
        /// OnSelectedCompatibleTypeChanged raises HasSubFields after the sub-fields are
        /// regenerated.
        /// </summary>
        public bool HasSubFields { get { return SubFields.Count != 0; } }
        #endregion SubFields

        #region CollectionElements
        ObservableCollection<ValueViewModel> _collectionElements = null;
        public ObservableCollection<ValueViewModel> CollectionElements
        {
            get
            {
                return _collectionElements ?? (_collectionElements = new ObservableCollection<ValueViewModel>());
            }
        }
        #region ElementType
        /// <summary>
        /// The element type is worked out from the selected type: Int32[] gives Int32, and
        /// List&lt;String&gt; gives String. Dictionary&lt;String,Int32&gt; has two generic
        /// arguments and gives null here, which AddNewCollectionElement handles separately.
        /// Non-generic types also give null.
        /// </summary>
        public Type CollectionElementType
        {
            get
            {
                var t = SelectedCompatibleType;
                if (t == null)
                    return null;
                if (t.HasElementType)
                    return t.GetElementType();
                if (t.IsGenericType)
                {
                    var eta = t.GetGenericArguments();
                    if (eta.Length == 1)
                        return eta[0];
                }
                return null;
            }
        }
        #endregion ElementType
        #region IsCollection
        /// <summary>
        /// Checks for the non-generic IEnumerable, which generic collections also implement. String
        /// is excluded even though it is enumerable, so it is edited as text.
        /// </summary>
        public bool IsCollection
        {
            get
            {
                var t = SelectedCompatibleType;
                if (t == null)
                    return false;
                if (t == typeof(String))
                    return false;
                var ifl = t.GetInterfaces();
                if (ifl.Contains(typeof(IEnumerable)))
                    return true;
                return false;
            }
        }
        #endregion IsCollection

        #region IsDictionary
        /// <summary>
        /// Checks for the non-generic IDictionary, which Dictionary&lt;K,V&gt; implements.
        /// </summary>
        public bool IsDictionary
        {
            get
            {
                var t = SelectedCompatibleType;
                if (t == null)
                    return false;
                var ifl = t.GetInterfaces();
                if (ifl.Contains(typeof(IDictionary)))
                    return true;
                return false;
            }
        }
        #endregion IsDictionary
        #endregion CollectionElements

        #region IsString
        public bool IsString { get { return SelectedCompatibleType == typeof(String); } }
        #endregion IsString

        #region IsParsable
        /// <summary>
        /// True for any selected type that declares a public static Parse(String), such as Int32,
        /// Double, Boolean or Guid, so the value can be typed in as text.
        /// </summary>
        public bool IsParsable
        {
            get
            {
                var t = SelectedCompatibleType;
                if (t == null)
                    return false;
                var mi = t.GetMethod("Parse", new Type[] { typeof(String) });
                if (mi != null && mi.IsStatic)
                    return true;
                return false;
            }
        }
        #endregion IsParsable

        #region IsEnum
        public bool IsEnum
        {
            get
            {
                var t = SelectedCompatibleType;
                if (t == null)
                    return false;
                return t.IsEnum;
            }
        }

        /// <summary>
        /// Null unless the selected type is an enum.
        /// </summary>
        public Array EnumValues { get { return IsEnum ? Enum.GetValues(SelectedCompatibleType) : null; } }
        #endregion IsEnum

        #region IsBoolean
        public bool IsBoolean { get { return SelectedCompatibleType == typeof(Boolean); } }
        #endregion IsBoolean

        #region IsRemovable
        bool _isRemovable;
        public bool IsRemovable
        {
            get
            {
                return _isRemovable;
            }
            protected set
            {
                if (_isRemovable != value)
                {
                    _isRemovable = value;
                    NotifyPropertyChanged("IsRemovable");
                }
            }
        }
        #endregion IsRemovable

        #region IsEditable
        bool _isEditable;
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            protected set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    NotifyPropertyChanged("IsEditable");
                }
            }
        }
        #endregion IsEditable

        #region IsExpandedByDefault
        private bool _isExpandedByDefault = false;
        public bool IsExpandedByDefault 
        {
            get { return _isExpandedByDefault;  } 
            set 
            {
                if (_isExpandedByDefault != value)
                {
                    _isExpandedByDefault = value;
                    NotifyPropertyChanged("IsExpandedByDefault");
                }
            }
        }
        #endregion IsExpandedByDefault
             
        #region CompatibleTypes
        ObservableCollection<Type> _compatibleTypes = null;
        public ObservableCollection<Type> CompatibleTypes { get { return _compatibleTypes ?? (_compatibleTypes = new ObservableCollection<Type>()); } }

        /// <summary>
        /// Rebuilds the candidate list in place and selects its first entry. When the value type is
        /// concrete, that first entry is the value type itself, and an empty list leaves the
        /// selection null. The selection's change handler then refreshes flags, templates and
        /// sub-fields.
        /// </summary>
        protected void UpdateCompatibleTypes()
        {
            CompatibleTypes.Clear();
            if (ValueType != null)
                GetCompatibleTypes(ValueType).ForEach(t => CompatibleTypes.Add(t));
            SelectedCompatibleType = CompatibleTypes.FirstOrDefault();
            NotifyPropertyChanged("HasAdditionalCompatibleTypes");
        }

        /// <summary>
        /// Example: for an abstract base such as Stream, the base itself is skipped and only
        /// concrete known or discovered subclasses are kept. The assembly scan is skipped for
        /// object because every type would match it. Distinct removes types found both among
        /// KnownTypes and by the scan.
        /// </summary>
        List<Type> GetCompatibleTypes(Type baseType)
        {
            var res = new List<Type>();
            if (!baseType.IsAbstract)
                res.Add(baseType);
            AddKnownCompatibleTypes(baseType, res);
            if (AutoGenerateCompatibleTypes && baseType != typeof(object))
            {
                AddCompatibleTypesFromLoadedAssemblies(baseType, res);
            }
            return res.Distinct().ToList();
        }

        void AddKnownCompatibleTypes(Type baseType, List<Type> res)
        {
            if (KnownTypes != null)
            {
                foreach (var kt in KnownTypes)
                {
                    // IsSubclassOf is false both for the type itself and for implemented
                    // interfaces. Known types therefore match only concrete classes that derive
                    // from baseType, whereas the assembly scan also accepts interface
                    // implementers.
                    if (kt.IsSubclassOf(baseType) && !kt.IsAbstract)
                        res.Add(kt);
                }
            }
        }

        static void AddCompatibleTypesFromLoadedAssemblies(Type baseType, List<Type> res)
        {
            var loadedAssemblies = GetLoadedAssemblies();
            if (loadedAssemblies == null)
                return;
            foreach (var a in loadedAssemblies)
            {
                if (a == null)
                    continue;
                Type[] types;
                // If an assembly fails to load some of its types, GetTypes throws. The catch below
                // keeps the non-null entries so that one broken dependency does not hide the
                // assembly's other candidates.
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();   // the types that did load
                }
                foreach (var t in types)
                {
                    // Accepts concrete classes that derive from baseType or implement it, so an
                    // interface ValueType also finds its implementations.
                    if ((t.IsSubclassOf(baseType) || t.GetInterfaces().Contains(baseType)) && !t.IsAbstract)
                        res.Add(t);
                }
            }
        }

        static Assembly[] GetLoadedAssemblies()
        {
            var appDomain = AppDomain.CurrentDomain;
            if (appDomain == null)
                return null;
            return appDomain.GetAssemblies();
        }
        #endregion CompatibleTypes

        #region SelectedCompatibleType
        Type _selectedCompatibleType;
        public Type SelectedCompatibleType
        {
            get
            {
                return _selectedCompatibleType;
            }
            set
            {
                if (_selectedCompatibleType != value)
                {
                    var oldValue = _selectedCompatibleType;
                    _selectedCompatibleType = value;
                    OnSelectedCompatibleTypeChanged(oldValue, _selectedCompatibleType);
                }
            }
        }
        /// <summary>
        /// The template is reselected first, because it depends only on the new type. A null type
        /// returns before any flags are re-raised. Sub-fields are regenerated before HasSubFields
        /// is raised, so bindings read the new count. Value is raised because its shape changed. A
        /// type that cannot hold null forces IsNull off afterwards.
        /// </summary>
        protected virtual void OnSelectedCompatibleTypeChanged(Type oldValue, Type newValue)
        {
            OnDataTemplatesChanged(DataTemplates, DataTemplates);   // reselect ValueDataTemplate for the new type
            NotifyPropertyChanged("SelectedCompatibleType");
            if (newValue == null)
                return;
            GenerateSubFieldsIfNeeded();
            NotifyPropertyChanged("IsString");
            NotifyPropertyChanged("IsParsable");
            NotifyPropertyChanged("IsCollection");
            NotifyPropertyChanged("IsEnum");
            NotifyPropertyChanged("IsBoolean");
            NotifyPropertyChanged("HasSubFields");
            NotifyPropertyChanged("IsNullable");
            NotifyPropertyChanged("IsDictionary");
            NotifyPropertyChanged("Value");
            if (!IsNullable)
                IsNull = false;
        }
        #endregion SelectedCompatibleType

        #region HasAdditionalCompatibleTypes
        public bool HasAdditionalCompatibleTypes
        {
            get
            {
                return CompatibleTypes.Count > 1;
            }
        }
        #endregion HasAdditionalCompatibleTypes

        #region KnownTypes
        IEnumerable<Type> _knownTypes;
        public IEnumerable<Type> KnownTypes
        {
            get
            {
                return _knownTypes;
            }
            set
            {
                if (_knownTypes != value)
                {
                    var oldValue = _knownTypes;
                    _knownTypes = value;
                    OnKnownTypesChanged(oldValue, _knownTypes);
                }
            }
        }

        /// <summary>
        /// Clearing the selection first means the reassignment in UpdateCompatibleTypes counts as a
        /// change even when the same first type is chosen again. That way templates and sub-fields
        /// are rebuilt using the new known types.
        /// </summary>
        protected virtual void OnKnownTypesChanged(IEnumerable<Type> oldValue, IEnumerable<Type> newValue)
        {
            SelectedCompatibleType = null;   // Smart recheck
            UpdateCompatibleTypes();
            NotifyPropertyChanged("KnownTypes");
        }
        #endregion KnownTypes

        #region AutoGenerateCompatibleTypes
        bool _autoGenerateCompatibleTypes = false;
        public bool AutoGenerateCompatibleTypes
        {
            get
            {
                return _autoGenerateCompatibleTypes;
            }
            set
            {
                if (_autoGenerateCompatibleTypes != value)
                {
                    var oldValue = _autoGenerateCompatibleTypes;
                    _autoGenerateCompatibleTypes = value;
                    OnAutoGenerateCompatibleTypesChanged(oldValue, _autoGenerateCompatibleTypes);
                }
            }
        }

        /// <summary>
        /// Uses the same clear-then-rebuild sequence as OnKnownTypesChanged, so turning the
        /// assembly scan on or off always reselects and regenerates.
        /// </summary>
        protected virtual void OnAutoGenerateCompatibleTypesChanged(bool oldValue, bool newValue)
        {
            SelectedCompatibleType = null;   // Smart recheck
            UpdateCompatibleTypes();
            NotifyPropertyChanged("AutoGenerateCompatibleTypes");
        }
        #endregion AutoGenerateCompatibleTypes

        #region IsNullable
        /// <summary>
        /// True for reference types and for Nullable&lt;T&gt;. For example, String and Int32? give
        /// true, while Int32 gives false. With no selected type the result is false.
        /// </summary>
        public bool IsNullable
        {
            get 
            {
                var t = SelectedCompatibleType;
                return t != null ? !t.IsValueType || Nullable.GetUnderlyingType(t) != null : false;
            }
        }
        #endregion IsNullable

        #region IsNull
        protected bool _isNull = false;
        public bool IsNull
        {
            get
            {
                return _isNull;
            }
            set
            {
                if (_isNull != value)
                {
                    var oldValue = _isNull;
                    _isNull = value;
                    OnIsNullChanged(oldValue, _isNull);
                    NotifyPropertyChanged("IsNull");
                }
            }
        }
        /// <summary>
        /// Hook for subclasses; the IsNull setter raises its notification after this returns.
        /// </summary>
        protected virtual void OnIsNullChanged(bool oldValue, bool newValue)
        {
        }
        #endregion IsNull

        #region Data templates
        #region DataTemplates
        IEnumerable<TypeDataTemplate> _dataTemplates;
        public IEnumerable<TypeDataTemplate> DataTemplates
        {
            get
            {
                return _dataTemplates;
            }
            set
            {
                if (_dataTemplates != value)
                {
                    var oldValue = _dataTemplates;
                    _dataTemplates = value;
                    OnDataTemplatesChanged(oldValue, _dataTemplates);
                    NotifyPropertyChanged("DataTemplates");
                }
            }
        }
        /// <summary>
        /// Templates are matched by exact type equality, not by inheritance, and the first match
        /// wins. A null collection clears this instance's template but leaves the children's
        /// templates as they were. A non-null collection is pushed to every existing sub-field and
        /// collection element.
        /// </summary>
        protected virtual void OnDataTemplatesChanged(IEnumerable<TypeDataTemplate> oldValue, IEnumerable<TypeDataTemplate> newValue)
        {
            ValueDataTemplate = null;
            if (newValue != null)
            {
                var t = SelectedCompatibleType;
                if (t != null)
                    ValueDataTemplate = newValue.Where(tdt1 => tdt1.ValueType == t).Select(tdt2 => tdt2.ValueViewModelDataTemplate).FirstOrDefault();
                foreach (var field in SubFields)
                    field.DataTemplates = newValue;
                foreach (var element in CollectionElements)
                    element.DataTemplates = newValue;
            }
        }

        #endregion DataTemplates

        #region ValueDataTemplate
        DataTemplate _valueDataTemplate = null;
        public DataTemplate ValueDataTemplate
        {
            get
            {
                return _valueDataTemplate;
            }
            set
            {
                if (_valueDataTemplate != value)
                {
                    _valueDataTemplate = value;
                    NotifyPropertyChanged("ValueDataTemplate");
                    NotifyPropertyChanged("HasValueDataTemplate");
                }
            }
        }
        public bool HasValueDataTemplate { get { return ValueDataTemplate != null; } }
        #endregion ValueDataTemplate
        #endregion Data templates

        #region AddNewCollectionElementCommand
        ICommand _addNewCollectionElementCommand = null;
        public ICommand AddNewCollectionElementCommand
        {
            get
            {
                // The command is created once and reused. It can execute only while the selected
                // type is a collection.
                return _addNewCollectionElementCommand ?? (_addNewCollectionElementCommand = new GeneralCommand(o => AddNewCollectionElement(true),
                                            o => IsCollection));
            }
        }

        /// <summary>
        /// Builds one child one level deeper, typed by the element type. For a dictionary such as
        /// Dictionary&lt;String,Int32&gt;, the child's type becomes
        /// KeyValuePairData&lt;String,Int32&gt;, so both key and value are editable. ValueType is
        /// assigned before KnownTypes and AutoGenerateCompatibleTypes, whose change handlers
        /// rebuild the candidate list with these settings when they differ from the defaults. The
        /// child's removal is routed back to this instance through the Removed callback.
        /// </summary>
        protected void AddNewCollectionElement(bool notifyValueChanged)
        {
            var nvvt = CollectionElementType;
            if (IsDictionary)
            {
                var t = SelectedCompatibleType;
                if (t.IsGenericType)
                {
                    var eta = t.GetGenericArguments();
                    if (eta.Length == 2)
                        nvvt = typeof(KeyValuePairData<,>).MakeGenericType(eta);
                }
            }
            var nvvm = new InputValueViewModel()
            {
                ValueLevel = ValueLevel + 1,
                ValueType = nvvt,
                IsRemovable = true,
                Removed = OnCollectionElementRemoved,
                KnownTypes = KnownTypes,
                AutoGenerateCompatibleTypes = AutoGenerateCompatibleTypes,
                DataTemplates = DataTemplates,
            };
            nvvm.PropertyChanged += NotifyOnValueChangedIfNeeded;
            CollectionElements.Add(nvvm);
            if (notifyValueChanged)
                NotifyPropertyChanged("Value");
        }

        /// <summary>
        /// Invoked through the element's Removed callback. It drops the element and, unless
        /// suppressed by the flag, reports that this collection's Value changed.
        /// </summary>
        protected void OnCollectionElementRemoved(ValueViewModel element)
        {
            CollectionElements.Remove(element);
            if (_needToNotifyOnValueChanged)
                NotifyPropertyChanged("Value");
        }
        #endregion AddNewCollectionElementCommand

        #region RemoveCommand
        ICommand _removeCommand = null;
        public ICommand RemoveCommand
        {
            get
            {
                // Can execute only while IsRemovable is set, which AddNewCollectionElement does
                // for collection elements.
                return _removeCommand ?? (_removeCommand = new GeneralCommand(o => Remove(),
                                            o => IsRemovable));
            }
        }

        /// <summary>
        /// Set by the owner to take this instance out of its container; Remove does nothing while
        /// it is null.
        /// </summary>
        public Action<ValueViewModel> Removed;
        protected void Remove()
        {
            if (Removed != null)
                Removed(this);
        }
        #endregion RemoveCommand

        #region ValueLevel
        /// <summary>
        /// Depth in the tree: a collection element is created at its parent's level plus one.
        /// </summary>
        protected int ValueLevel { get; set; }

        /// <summary>
        /// Static, so the limit is shared by every instance; the static constructor starts it at
        /// 15.
        /// </summary>
        static public int MaxValueLevel { get; set; }
        static ValueViewModel()
        {
            MaxValueLevel = 15;
        }
        #endregion ValueLevel

        protected abstract void AddPropertyValueViewModel(PropertyInfo pi);
        protected abstract void AddFieldValueViewModel(FieldInfo fi);

        /// <summary>
        /// The old sub-fields are always cleared first. Types edited as a single value (string,
        /// parsable, collection or enum), null values, and levels beyond the limit get no children.
        /// For example, with the default limit, an instance at level 16 stops here. Only writable
        /// properties and public fields are handed to the subclass hooks, and unusable results are
        /// pruned afterwards.
        /// </summary>
        protected virtual void GenerateSubFieldsIfNeeded()
        {
            SubFields.Clear();
            var t = SelectedCompatibleType;
            if (t == null)
                return;
            if (IsString || IsParsable || IsCollection || IsEnum || IsNull || ValueLevel > MaxValueLevel)
                return;
            var props = t.GetProperties();
            foreach (var pi in props)
            {
                if (pi.CanWrite)
                    AddPropertyValueViewModel(pi);
            }
            var fields = t.GetFields();
            foreach (var fi in fields)
            {
                if (fi.IsPublic)
                    AddFieldValueViewModel(fi);
            }
            RemoveUnwantedSubFields();
        }

        private void RemoveUnwantedSubFields()
        {
            var t = SelectedCompatibleType;
            if (t == null)
                return;
            // Data-contract types that implement IExtensibleDataObject expose an ExtensionData
            // property. It is removed because it is not user data.
            if (t.GetInterfaces().Contains(typeof(IExtensibleDataObject)))
                SubFields.Where(f => f.Name == "ExtensionData").ToList().ForEach(f => SubFields.Remove(f));
            // Drops children that would have no editor: anything that is neither string, parsable,
            // collection nor enum, has no sub-fields of its own, and is not null. An example is a
            // property whose type is a class with no writable members.
            SubFields.Where(f => !f.IsString && !f.IsParsable && !f.IsCollection && !f.IsEnum && !f.HasSubFields && !f.IsNull).ToList().ForEach(f => SubFields.Remove(f));
        }
    }
}
