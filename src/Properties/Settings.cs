using System.Configuration;

namespace Norvetor.MBox.Properties
{
    internal sealed partial class Settings
    {
        /// <summary>
        /// Mono writes a user setting still at its default as an empty value; assigning each
        /// user-scoped setting before saving makes Save keep its real value.
        /// </summary>
        public Settings()
        {
            SettingsSaving += (sender, e) =>
            {
                foreach (SettingsProperty property in Properties)
                {
                    if (property.Attributes[typeof(UserScopedSettingAttribute)] != null) this[property.Name] = this[property.Name];
                }
            };
        }
    }
}
