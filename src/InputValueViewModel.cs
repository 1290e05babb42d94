using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace ObjectPresentation {
    /// <summary>
    /// Represents a value view model that allows input of a value.
    /// </summary>
    public class InputValueViewModel : ValueViewModel {
        /// <summary>
        /// Initializes a new instance of the <see cref="InputValueViewModel"/> class.
        /// </summary>
        public InputValueViewModel() {
            // An instance starts editable and in the null state until a value is assigned.
            IsEditable = true;
            IsNull = true;
        }
        /// <inheritDoc />
        protected override void OnValueTypeChanged(Type oldValue, Type newValue) {
            base.OnValueTypeChanged(oldValue, newValue);
            // Booleans are given false, not null, each time the value type changes.
            if(IsBoolean) {
                Value = false;
            }
        }
        /// <inheritDoc />
        public override object Value {
            get {
                // Every read rebuilds the value from internal state and stores it back. For
                // example, a parsable int with text "5" leaves 5 in _value after the read.
                _value = GetValue();
                return _value;
            }
            set {
                base.Value = value;
            }
        }

        /// <summary>
        /// Gets the object internally stored in this value.
        /// </summary>
        /// <returns>
        /// The object, which this value is representing
        /// with accordance to <see cref="P:ObjectPresentation.ValueViewModel.ValueType"/> , stored in this value view model
        /// </returns>
        protected virtual object GetValue() {
            // The checks run in order. A nullable null wins over everything, and a null string
            // reads as "" rather than null.
            if(IsNullable && IsNull) {
                return null;
            }
            else if(IsString && _value == null) {
                return "";
            }
            else if(IsParsable) {
                return ParseIfNeeded(_value);
            }
            else if(IsCollection) {
                return GenerateValueFromCollectionElements();
            }
            else if(HasSubFields) {
                return GenerateValueFromSubFields();
            }
            else if(IsEnum) {
                return GenerateEnumValue();
            }
            else {
                return _value;
            }
        }

        /// <summary>
        /// Runs the object's static Parse method if it has one.
        /// </summary>
        /// <returns>
        /// A parsed variant of the specified object or the specified object itself,
        /// if there is no Parse method.
        /// </returns>
        protected object ParseIfNeeded(object orgVal) {
            if(orgVal == null) {
                return orgVal;
            }
            else if(SelectedCompatibleType == null) {
                return orgVal;
            }
            else {
                // Only a public static Parse(string) counts, such as int.Parse. Without one, the
                // value passes through unchanged.
                var parseMethod = SelectedCompatibleType.GetMethod("Parse", new[] { typeof(string) });
                if(parseMethod != null && parseMethod.IsStatic) {
                    try {
                        return parseMethod.Invoke(null, new object[] { orgVal.ToString() });
                    }
                    catch {
                        // Any parse failure lands here. A value type falls back to its default, so
                        // "abc" for int yields 0. A reference type yields null.
                        if(SelectedCompatibleType.IsValueType) {
                            try {
                                return Activator.CreateInstance(SelectedCompatibleType);
                            }
                            catch {
                                return null;
                            }
                        }
                        else {
                            return null;
                        }
                    }
                }
                else {
                    return orgVal;
                }
            }
        }

        /// <summary>
        /// Creates an object based on <see cref="SelectedCompatibleType"/>
        /// and sets its properties and fields with <see cref="SubFields"/> values.
        /// </summary>
        /// <returns>
        /// An object based on <see cref="SelectedCompatibleType"/>
        /// or <c>null</c> if one can't be created.
        /// </returns>
        protected object GenerateValueFromSubFields() {
            var compType = SelectedCompatibleType;
            if(compType == null) {
                return null;
            }
            object result = null;
            try {
                // The parameterless constructor is tried first. Otherwise each public constructor
                // is tried with every argument null, and the first one that succeeds is used.
                result = Activator.CreateInstance(compType);
            }
            catch(Exception) {
                /// Let's try with constructor parameters
                var constructorInfos = compType.GetConstructors();
                foreach(var constructorInfo in constructorInfos) {
                    var parameters = new object[constructorInfo.GetParameters().Count()]; /// create array with default values
                    try {
                        result = Activator.CreateInstance(compType, parameters);
                    }
                    catch(Exception) {
                    }
                    if(result != null) {
                        break;
                    }
                }
            }
            if(result != null) {
                // Each input sub field writes its own member into the new object. Sub fields of
                // other kinds are skipped.
                foreach(var subField in SubFields) {
                    InputValueViewModel ivm = subField as InputValueViewModel;
                    if(ivm != null) {
                        ivm.SetObjectFieldValue(result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the field or property of the specified object represented by this view model.
        /// </summary>
        /// <param name="o">The object whose field or property is to be set.</param>
        protected virtual void SetObjectFieldValue(object o) {
        }

        /// <summary>
        /// Uses <see cref="M:System.Activator.CreateInstance(System.Type)"/> to create an object of <see cref="SelectedCompatibleType"/>
        /// type and fills it with <see cref="CollectionElements"/> accordingly to its type
        /// </summary>
        /// <returns>
        /// An object of <see cref="SelectedCompatibleType"/> type that was filled
        /// with <see cref="CollectionElements"/>. It can be
        /// an <see cref="T:System.Array"/> , or
        /// an <see cref="T:System.Collections.IDictionary"/> , or
        /// an <see cref="T:System.Collections.IList"/> , or
        /// any other collection.
        /// This method returns <c>null</c> if the object can't be created
        /// or <see cref="SelectedCompatibleType"/> is <c>null</c>.
        /// </returns>

        protected object GenerateValueFromCollectionElements() {
            var compType = SelectedCompatibleType;
            if(compType == null) {
                return null;
            }
            object result = null;
            // The array is sized to the full element count, including null view models, whose
            // slots keep the element type's default.
            if(compType.IsSubclassOf(typeof(Array))) {
                var elementType = CollectionElementType;
                if(elementType != null) {
                    result = Array.CreateInstance(elementType, CollectionElements.Count);
                    FillArrayWithCollectionElements(result as Array);
                }
            }
            else if(compType.GetInterfaces().Contains(typeof(IDictionary))
                && compType.IsGenericType
                && compType.GetGenericArguments().Length == 2) {
                try {
                    result = Activator.CreateInstance(compType);
                }
                catch(Exception) {
                }
                if(result != null) {
                    FillDictionaryWithCollectionElements(result as IDictionary);
                }
            }
            else if(compType.GetInterfaces().Contains(typeof(IList))) {
                try {
                    result = Activator.CreateInstance(compType);
                }
                catch(Exception) {
                }
                if(result != null) {
                    FillListWithCollectionElements(result as IList);
                }
            }
            else {
                // Other collections are filled through a reflected Add method, e.g.
                // HashSet<T>.Add.
                try {
                    result = Activator.CreateInstance(compType);
                }
                catch(Exception) {
                }
                if(result != null) {
                    FillCollectionWithCollectionElements(result);
                }
            }
            return result;
        }

        /// <summary>
        /// Fill the specified collection of compatible generic type with <see cref="CollectionElements"/> values
        /// </summary>
        /// <param name="o">
        /// An instance of collection object that be filled with <see cref="CollectionElements"/> values.
        /// </param>

        private void FillCollectionWithCollectionElements(object o) {
            var compType = CollectionElementType;
            if(compType == null) {
                return;
            }
            // Add must take exactly the element type. Without such a method the collection stays
            // empty.
            MethodInfo mi = o.GetType().GetMethod("Add", new[] { compType });
            if(mi == null) {
                return;
            }
            foreach(var element in CollectionElements) {
                if(element != null) {
                    try {
                        mi.Invoke(o, new[] { element.Value });
                    }
                    catch {
                    }
                }
            }
        }

        /// <summary>
        /// Fills the IDictionary with <see cref="CollectionElements"/>
        /// </summary>
        /// <param name="d">
        /// An IDictionary object to be filled with the elements of <see cref="CollectionElements"/>
        /// </param>

        private void FillDictionaryWithCollectionElements(IDictionary d) {
            foreach(var element in CollectionElements) {
                if(element == null) {
                    continue;
                }
                var value = element.Value;
                var vType = value == null ? null : value.GetType();
                // Only KeyValuePairData elements become entries. Pairs with a null key are
                // skipped. With duplicate keys the first one wins, so two entries keyed "a" leave
                // one entry.
                if(vType != null && vType.IsGenericType && vType.GetGenericTypeDefinition() == typeof(KeyValuePairData<,>)) {
                    var keyProp = vType.GetProperty("Key");
                    var valueProp = vType.GetProperty("Value");
                    var key = keyProp.GetValue(value, null);
                    var vValue = valueProp.GetValue(value, null);
                    if(key != null && !d.Contains(key)) {
                        d.Add(key, vValue);
                    }
                }
            }
        }

        /// <summary>
        /// Fills a specified <see cref="IList"/> with the <see cref="CollectionElements"/>.
        /// </summary>
        /// <param name="l">An <see cref="IList"/> to be filled with <see cref="CollectionElements"/> </param>
        private void FillListWithCollectionElements(IList l) {
            foreach(var element in CollectionElements) {
                if(element != null) {
                    // Null view models are skipped, but a null Value is still added to the list.
                    l.Add(element.Value);
                }
            }
        }

        /// <summary>
        /// Fills a specified <see cref="Array"/> with <see cref="CollectionElements"/>
        /// </summary>
        /// <param name="a">
        /// An <see cref="Array"/> of any base type obtained by <c>Array.CreateInstance(<see cref="CollectionElementType"/>, <see cref="CollectionElements"/>.Count);</c> method call.
        /// </param>

        private void FillArrayWithCollectionElements(Array a) {
            int i = 0;
            foreach(var element in CollectionElements) {
                if(element != null) {
                    a.SetValue(element.Value, i);
                }
                // The index advances even for a null view model, so every element keeps its own
                // position.
                i++;
            }
        }

        /// <summary>
        /// Obtains an <see cref="Enum"/> value based on <see cref="SelectedCompatibleType"/> and <see cref="ValueViewModel.Value"/>
        /// </summary>
        /// <returns>An object representing one of an <see cref="Enum"/>'s data if one can be obtained or <c>null</c>.</returns>
        protected object GenerateEnumValue() {
            var compType = SelectedCompatibleType;
            if(_value != null && compType != null && compType.IsEnum) {
                var vals = Enum.GetValues(compType);
                foreach(var val in vals) {
                    // Matching is by name only. "Red" yields the Red member, while "2" matches
                    // nothing and the raw value is returned.
                    if(Enum.GetName(compType, val) == _value.ToString()) {
                        return val;
                    }
                }
            }
            return _value;
        }

        /// <inheritDoc />
        protected override void OnValueChanged(object oldValue, object newValue) {
            // Children and type are updated before base raises change notifications, so listeners
            // see the new state.
            UpdateValue(newValue);
            base.OnValueChanged(oldValue, newValue);
        }

        /// <summary>
        /// Updates information stored in view model with the specified value.
        /// </summary>
        /// <param name="value"> The object to be represented with this view model.</param>

        protected void UpdateValue(object value) {
            // Above the depth limit nothing is touched, including IsNull and the children.
            if(ValueLevel > MaxValueLevel) { /// too deep to parse, let's stop recursion
                return;
            }
            IsNull = value == null;
            if(value == null) {
                // Children are cleared so that stale sub fields or elements can't rebuild an old
                // value.
                SubFields.Clear();
                CollectionElements.Clear();
                return;
            }
            // The runtime type is adopted only when no compatible type is chosen or the value is
            // complex. For example, a List<int> assigned where ValueType is already set makes
            // List<int> the selected compatible type.
            if(SelectedCompatibleType == null || IsCollection || HasSubFields) {
                var t = value.GetType();
                if(ValueType == null) {
                    ValueType = t;
                }
                else if(SelectedCompatibleType != t) {
                    SelectedCompatibleType = t;
                }
            }
            if(HasSubFields || IsCollection) {
                // This flag stops NotifyOnValueChangedIfNeeded from rebuilding the value while
                // children are being pushed new values.
                _needToNotifyOnValueChanged = false;
                UpdateSubFields(value);
                UpdateCollectionElements(value);
                _needToNotifyOnValueChanged = true;
            }
        }

        /// <summary>
        /// Updates information stored in this view model with <see cref="CollectionElements"/> elements.
        /// </summary>
        /// <param name="newValue">An object that contains updated information about <see cref="CollectionElements"/> elements.</param>

        private void UpdateCollectionElements(object newValue) {
            var ie = newValue as IEnumerable;
            if(!IsCollection || ie == null) {
                return;
            }
            int i = 0;
            foreach(var element in ie) {
                if(i >= CollectionElements.Count) {
                    AddNewCollectionElement(false);
                }
                var elementVM = CollectionElements[i];
                if(elementVM != null) {
                    var elementType = element == null ? null : element.GetType();
                    // Read-only KeyValuePair items are wrapped in the settable KeyValuePairData,
                    // which is the only element form the dictionary fill accepts.
                    if(elementType != null && elementType.IsGenericType && elementType.GetGenericTypeDefinition() == typeof(KeyValuePair<,>)) {
                        var pairDataType = typeof(KeyValuePairData<,>).MakeGenericType(elementType.GetGenericArguments());
                        var pairData = Activator.CreateInstance(pairDataType, new[] { element });
                        elementVM.Value = pairData;
                    }
                    else {
                        elementVM.Value = element;
                    }
                }
                i++;
            }
            /// sync the count of elements
            while(CollectionElements.Count > i) {
                // For example, with five element view models and a three-item value, indices 3 and
                // 4 are removed.
                CollectionElements.RemoveAt(i);
            }
        }

        /// <summary>
        /// Updates information stored in this view model with <see cref="SubFields"/> elements.
        /// </summary>
        /// <param name="newValue">An object that contains updated information about <see cref="SubFields"/> elements.</param>

        private void UpdateSubFields(object newValue) {
            if(newValue == null) {
                return;
            }
            var type = newValue.GetType();
            foreach(var subField in SubFields) {
                if(subField is PropertyInputValueViewModel) {
                    // Members are matched by name on the runtime type. A member that type lacks
                    // leaves the sub field unchanged.
                    var prop = type.GetProperty(subField.Name);
                    if(prop != null) {
                        subField.Value = prop.GetValue(newValue, null);
                    }
                }
                else if(subField is FieldInputValueViewModel) {
                    var field = type.GetField(subField.Name);
                    if(field != null) {
                        subField.Value = field.GetValue(newValue);
                    }
                }
            }
        }

        /// <inheritDoc />
        protected override void NotifyOnValueChangedIfNeeded(object sender, PropertyChangedEventArgs e) {
            // Only changes to a child's Value count, and only outside UpdateValue's push to the
            // children.
            if(_needToNotifyOnValueChanged && e.PropertyName == "Value") {
                if(HasSubFields && HasValueDataTemplate && _value != GetValue()) {
                    /// If we have Value in DataTemplate and SubFields,
                    /// then assume that when SubField is changed,
                    /// Value has to change too, because SubFields are only redirects to <see cref="_value"/> variable properties,
                    /// but Value's getter returns a new object based on <see cref="_value"/> variable, and the result of <see cref="GetValue"/> is subject to change,
                    /// when <see cref="GetValue"/> doesn't return the same object as <see cref="_value"/>.

                    UpdateValue(_value);
                }
            }
            base.NotifyOnValueChangedIfNeeded(sender, e);
        }

        /// <inheritDoc />
        protected override void OnIsNullChanged(bool oldValue, bool newValue) {
            base.OnIsNullChanged(oldValue, newValue);
            if(!HasSubFields) {
                // Sub fields are generated before GetValue runs, so an object can be built from
                // them.
                GenerateSubFieldsIfNeeded();
            }
            _value = GetValue();
            NotifyPropertyChanged("Value");
        }

        /// <inheritDoc />
        protected override void AddPropertyValueViewModel(PropertyInfo pi) {
            // Each child is one level deeper, which lets MaxValueLevel bound the nesting. It
            // shares this model's type settings, and its changes are routed back through
            // NotifyOnValueChangedIfNeeded.
            var pvm = new PropertyInputValueViewModel(pi, ValueLevel + 1) {
                KnownTypes = KnownTypes,
                AutoGenerateCompatibleTypes = AutoGenerateCompatibleTypes,
                DataTemplates = DataTemplates
            };
            pvm.PropertyChanged += NotifyOnValueChangedIfNeeded;
            SubFields.Add(pvm);
        }

        /// <inheritDoc />
        protected override void AddFieldValueViewModel(FieldInfo fi) {
            var fvm = new FieldInputValueViewModel(fi, ValueLevel + 1) {
                KnownTypes = KnownTypes,
                AutoGenerateCompatibleTypes = AutoGenerateCompatibleTypes,
                DataTemplates = DataTemplates
            };
            fvm.PropertyChanged += NotifyOnValueChangedIfNeeded;
            SubFields.Add(fvm);
        }
    }
}
