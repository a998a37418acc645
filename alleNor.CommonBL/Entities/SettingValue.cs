namespace alleNor.CommonBL.Entities
{
    /// <summary>
    /// Describes a program setting by its default value.
    /// </summary>
    public class SettingValue
    {
        public SettingValue(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }
}
