/*
 * Reads and writes single rows of the Settings table by their Type name. Each public method opens
 * its own context from the factory inside a using block, so no context or connection outlives the
 * call and nothing is cached between calls. Values are stored as text, and each reader turns them
 * into a bool by its own rule.
 */
using System;
using ApplicationDatabaseLibrary.Factories;
using ApplicationDatabaseLibrary.Models;
using ApplicationDatabaseLibrary.Repositories;

namespace ApplicationDatabaseLibrary.Services
{
    public class SettingsService
    {
        private readonly NorvelorContextFactory NorvelorContextFactory;

        public SettingsService()
        {
            // A Database is built here only to obtain its factory.
            var database = new Database();
            NorvelorContextFactory = database.NorvelorContextFactory;
        }

        public void SetAdEnabledSetting(bool enabled)
        {
            using (var norvelorContext = NorvelorContextFactory.Create())
            {
                var settingsRepository = new SettingsRepository(norvelorContext);

                var setting = settingsRepository.GetSettingByKey("ad_enabled_at");
                if (setting == null)
                {
                    // Add returns the same tracked entity, so the Value assignment below and
                    // SaveChanges insert the row in one step.
                    setting = norvelorContext.Settings.Add(new Setting { Type = "ad_enabled_at", CreatedAt = DateTime.Now });
                }
                // Enabling stores the current time as text; disabling stores an empty string and
                // keeps the row.
                setting.Value = enabled ? DateTime.Now.ToString() : "";
                norvelorContext.SaveChanges();
            }
        }

        public bool AdSettingEnabled()
        {
            using (var norvelorContext = NorvelorContextFactory.Create())
            {
                var settingsRepository = new SettingsRepository(norvelorContext);

                var setting = settingsRepository.GetSettingByKey("ad_enabled_at");
                if (setting == null)
                {
                    return false;
                }

                // A null or empty Value counts as disabled, which matches what SetAdEnabledSetting
                // writes for false.
                return (setting.Value != null && setting.Value != "");
            }
        }

        public bool IsUsingDefaultProxySettings()
        {
            using (var norvelorContext = NorvelorContextFactory.Create())
            {
                var settingsRepository = new SettingsRepository(norvelorContext);

                // True for any stored value except exactly "0".
                return (settingsRepository.GetSettingByKey("use_default_proxy_settings").Value != "0");
            }
        }
        
        public bool IsProxyUsed()
        {
            using (var norvelorContext = NorvelorContextFactory.Create())
            {
                var settingsRepository = new SettingsRepository(norvelorContext);

                // Only the exact, case-sensitive text "true" counts as a proxy in use.
                return (settingsRepository.GetSettingByKey("proxy_used").Value == "true");
            }
        }
        
        public bool VerifyAttendanceWritebacks()
        {
            using (var norvelorContext = NorvelorContextFactory.Create())
            {
                var settingsRepository = new SettingsRepository(norvelorContext);
    
                var setting = settingsRepository.GetSettingByKey("verify_attendance_writebacks");
                
                // A missing row leaves verification on by default; VerifyBehaviourWritebacks
                // follows the same rule.
                if (setting == null)
                {
                    return true;
                }
    
                return setting.Value != "0";
            }
        }
        
        
        public bool VerifyBehaviourWritebacks()
        {
            using (var norvelorContext = NorvelorContextFactory.Create())
            {
                var settingsRepository = new SettingsRepository(norvelorContext);
    
                var setting = settingsRepository.GetSettingByKey("verify_behaviour_writebacks");
                
                if (setting == null)
                {
                    return true;
                }
    
                return setting.Value != "0";
            }
        }
    }
}
