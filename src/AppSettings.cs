using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;

/// <summary>
/// Wrapper over the application's IsolatedStorageSettings. Every write is saved at once.
/// TryGetSetting casts directly, so a value must be read with the type it was stored as.
/// </summary>
public static class AppSettings
{
    // Our isolated storage settings
    static IsolatedStorageSettings Settings =
      IsolatedStorageSettings.ApplicationSettings;


    // Save a string by a certain key name
    public static void StoreSetting(string settingName, string value)
    {
        StoreSetting<string>(settingName, value);
    }

    // Save any type of vaue by a certain key name
    public static void StoreSetting<TValue>(string settingName, TValue value)
    {
        // When adding a value...
        if (!Settings.Contains(settingName))
        {
            // Add throws on a key that already exists, hence the Contains check.
            Settings.Add(settingName, value);
        } // We are changing the value
        else
        {
            // The indexer replaces the existing value; Save below persists it either way.
            Settings[settingName] = value;
        }

        // Store the actual settings
        Settings.Save();
    }


    // Try to see if we find our value
    public static bool TryGetSetting<TValue>(string settingName,
      out TValue value)
    {
        // If we do contain a value...
        if (Settings.Contains(settingName))
        {
            // Get it
            value = (TValue)Settings[settingName];

            // And indicate we were succesful
            return true;
        }
        else
        {
            // Set the out variable to its default
            value = default(TValue);

            // And indicate we were not
            return false;
        }
    }
    // Remove any setting with a certain key name
    public static void RemoveSetting(string settingName)
    {
        // Remove the setting by this name
        Settings.Remove(settingName);

        // Store the actual settings
        Settings.Save();
    }
}
