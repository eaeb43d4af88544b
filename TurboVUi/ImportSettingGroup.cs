using System;

namespace TurboVUi
{
    /// <summary>
    /// The settings group a field of the gateway settings belongs to when settings are imported;
    /// the wire encoding ignores it.
    /// </summary>
    public enum ImportSettingGroup
    {
        Ignore,
        General,
        UserAccounts,
        ZonesChannels,
        RadioAliases
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ImportSettingGroupAttribute : Attribute
    {
        public ImportSettingGroupAttribute(ImportSettingGroup group)
        {
            Group = group;
        }

        public ImportSettingGroup Group { get; private set; }
    }
}
