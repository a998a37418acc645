/*
 * Drop-down list that offers the values of an enum type. SetDataSource stores the resource
 * manager, key prefix, enum type and values to hide. RefreshItems then rebuilds the data source as
 * one SimpleItem per remaining value, with Value and DisplayValue bound as value and display
 * members. Each display text comes from the resource manager under the prefix plus the value name;
 * if no entry is found, the value name is split into words.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;

namespace alleNor.Common.UserControls {
    public class EnumComboBox : ComboBox {
        public EnumComboBox()
            : base() {
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        private Type _enumType = null;
        private Enum[] _hiddenValues = null;

        [Category("Enum"),
        Description("The enumeration type for the value list. (Must be set manually by code.)")]
        public Type EnumType {
            get { return _enumType; }
            set {
                if(value == null) {
                    _enumType = null;
                } else {
                    // A type that is not an enum throws before the field changes, so the previous
                    // type stays in place.
                    if(!value.IsEnum)
                        throw new ArgumentException(String.Format("{0} is not an enum type.", value.FullName));
                    _enumType = value;
                }
            }
        }

        [Category("Enum"),
        Description("The optional resource manager to obtain the display values from. (Must be set manually by code.)")]
        public ResourceManager ResourceManager { get; set; }

        [Category("Enum"),
        Description("An optional prefix for the resource key. The resource key will be build as concatenation of ResourceKeyPrefix the enum value name.")]
        public string ResourceKeyPrefix { get; set; }

        /// <summary>
        /// Provides access to the value/display value list. 
        /// </summary>
        public new IList<SimpleItem> DataSource {
            get { return base.DataSource as IList<SimpleItem>; }
            set { base.DataSource = value; }
        }

        [Browsable(false)]
        public void SetDataSource(Type enumType, ResourceManager resourceManager, string resourceKeyPrefix, params Enum[] hiddenValues) {
            ResourceKeyPrefix = resourceKeyPrefix;
            ResourceManager = resourceManager;
            // This goes through the property so that a non-enum type throws here. By then the
            // prefix and resource manager are already stored, but _hiddenValues and the items stay
            // unchanged.
            EnumType = enumType;
            _hiddenValues = hiddenValues;
            RefreshItems();
        }

        protected override void RefreshItems() {
            if(_enumType == null) {
                DataSource = null;
            } else {
                IEnumerable<Enum> list = Enum.GetValues(_enumType).Cast<Enum>();

                // Except returns only distinct elements, so this step also removes any repeated
                // values.
                if(_hiddenValues != null)
                    list = list.Except(_hiddenValues);

                DataSource = list.Select(x => new SimpleItem(x, GetString(x))).ToList();

            }
            this.ValueMember = "Value";
            this.DisplayMember = "DisplayValue";
            base.RefreshItems();
        }

        private string GetString(Enum x) {
            // A null ResourceKeyPrefix concatenates as empty, so the key is then just the value
            // name.
            string ret = ResourceManager == null ? null : ResourceManager.GetString(ResourceKeyPrefix + x.ToString());
            // Example: with no resource entry, XmlFile2 is shown as Xml File 2 and XMLFile as XML
            // File.
            if(ret == null) {
                // Split CamelCaseWord to Camel Case Word
                ret = Regex.Replace(x.ToString(), @"(?<a>(?<!^)((?:[A-Z][a-z])|(?:(?<!^[A-Z]+)[A-Z0-9]+(?:(?=[A-Z][a-z])|$))|(?:[0-9]+)))", @" ${a}");
            }
            return ret;
        }

        /// <summary>
        /// Pairs an enum value with its display text; these are the rows bound to the combo box.
        /// </summary>
        [System.Diagnostics.DebuggerDisplay("{Value} = {DisplayValue}")]
        public class SimpleItem {
            public SimpleItem(Enum value, string displayName) {
                this.Value = value;
                this.DisplayValue = displayName;
            }

            public Enum Value { get; set; }
            public string DisplayValue { get; set; }
        }
    }
}
