/*
 * Persists app preferences in the platform settings store reached through CrossSettings.Current
 * and exposes them as typed properties on one shared instance. Most flags are stored as JSON text
 * and parsed on every read, while counters and some strings use the store's native types, so a key
 * must always be written in the same form it is read. Every getter reads the store afresh and
 * every setter writes straight through; only NumRecentDocuments lives in memory. Reset returns
 * most keys to fixed values, and version text comes from a platform service.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Xamarin.Forms;
using System.Security.Cryptography;

namespace MobileHR.Data
{
    public class Settings
    {
        /// <summary>
        /// Backing field for Current; it stays null until the first access.
        /// </summary>
        private static Settings settings;

        /// <summary>
        /// Fetched on each use, so every property goes straight to the plugin's store.
        /// </summary>
        static ISettings AppSettings
        {
            get
            {
                return CrossSettings.Current;
            }
        }

        #region Settings Properties

        public bool WelcomePageShown 
        {
            get
            {
                // Flags are kept as JSON text: the setter stores the serialized bool and the
                // getter parses it, using the text false when the key is absent.
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("welcome_page_shown", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("welcome_page_shown", JsonConvert.SerializeObject(value));
            }
        }

        public int DigitsInPin
        {
            get
            {
                // Native int that reads 0 when absent; Reset also writes 0.
                return AppSettings.GetValueOrDefault("digits_in_pin", 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue("digits_in_pin", value);
            }
        }

        public int FailedLoginAttempts
        {
            get
            {
                // Native int counter that reads 0 when absent; Reset sets it back to 0.
                return AppSettings.GetValueOrDefault("failed_login_attempts", 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue("failed_login_attempts", value);
            }
        }

        public int FailedFingerprintLoginAttempts
        {
            get
            {
                // Kept separately from the PIN counter above, under its own key; Reset zeroes
                // both.
                return AppSettings.GetValueOrDefault("failed_fingerprint_login_attempts", 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue("failed_fingerprint_login_attempts", value);
            }
        }

        public DateTime? LockedTime
        {
            get
            {
                // Setting null stores the JSON text null, which reads back as null; a set time
                // round-trips through Json.NET's date format.
                return JsonConvert.DeserializeObject<DateTime?>(AppSettings.GetValueOrDefault("lockout_time", string.Empty));
            }
            set
            {
                AppSettings.AddOrUpdateValue("lockout_time", JsonConvert.SerializeObject(value));
            }
        }

        public bool BiometricsIsEnrolled
        {
            get
            {
                // The key name differs from the property name, so renaming either must keep the
                // stored key as it is.
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("has_enrolled_fingerprint", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("has_enrolled_fingerprint", JsonConvert.SerializeObject(value));
            }
        }

        public bool RecentlyLoggedOut
        {
            get
            {
                // Reset does not touch this flag, so its value survives a reset.
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("recently_logged_out", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("recently_logged_out", JsonConvert.SerializeObject(value));
            }
        }

        public bool SortByDocumentType
        {
            get
            {
                // Unlike the other flags, this defaults to true when absent, and Reset also writes
                // true.
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("sort_by_document_type", "true"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("sort_by_document_type", JsonConvert.SerializeObject(value));
            }
        }

        public bool AskedBiometricLogin
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("asked_biometric_login", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("asked_biometric_login", JsonConvert.SerializeObject(value));
            }
        }

        public bool BiometricsPromptDismissed
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("biometric_prompt_dismissed", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("biometric_prompt_dismissed", JsonConvert.SerializeObject(value));
            }
        }

        public string BiometricAuthType
        {
            get
            {
                // Plain string, not JSON text; Reset leaves it unchanged.
                return AppSettings.GetValueOrDefault("biometric_auth_type", "");
            }
            set
            {
                AppSettings.AddOrUpdateValue("biometric_auth_type", value);
            }
        }

        public bool UsesTestEnvironment
        {
            get
            {
                // The test, test v2 and demo environment flags are three separate keys, and Reset
                // clears all of them together with DemoAccountSignedIn.
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("uses_test_environment", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("uses_test_environment", JsonConvert.SerializeObject(value));
            }
        }

        public bool UsesDemoEnvironment
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("uses_demo_environment", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("uses_demo_environment", JsonConvert.SerializeObject(value));
            }
        }

        public bool DemoAccountSignedIn
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("demo_account_signed_in", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("demo_account_signed_in", JsonConvert.SerializeObject(value));
            }
        }

        public bool UsesTestV2Environment
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("uses_test_v2_environment", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("uses_test_v2_environment", JsonConvert.SerializeObject(value));
            }
        }

        public int LastUsedRecordIndex
        {
            get
            {
                // Defaults to -1 when absent, but Reset stores 0, so after a reset the getter
                // returns 0.
                return AppSettings.GetValueOrDefault("last_used_record_index", -1);
            }
            set
            {
                AppSettings.AddOrUpdateValue("last_used_record_index", value);
            }
        }

        public bool UsesDOBAlt
        {
            get
            {
                // Stored as a native bool rather than as JSON text, unlike the neighbouring flags.
                return AppSettings.GetValueOrDefault("uses_dob_alt", false);
            }
            set
            {
                AppSettings.AddOrUpdateValue("uses_dob_alt", value);
            }
        }

        public bool DarkModeEnabled
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("dark_mode_enabled", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("dark_mode_enabled", JsonConvert.SerializeObject(value));
            }
        }

        public int FPDTheme
        {
            get
            {
                // Native int that reads 0 when absent; Reset leaves it unchanged.
                return AppSettings.GetValueOrDefault("fpd_theme", 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue("fpd_theme", value);
            }
        }

        public List<DocumentType> DocumentTypes
        {
            get
            {
                // Each read deserializes a fresh list, so changes to the returned list are not
                // stored; assign the whole list back to persist it. An absent key gives an empty
                // list.
                return JsonConvert.DeserializeObject<List<DocumentType>>(AppSettings.GetValueOrDefault("document_types", "[]"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("document_types", JsonConvert.SerializeObject(value));
            }
        }

        public bool DarkModeScheduled
        {
            get
            {
                // Stored under dark_theme_scheduled, a key that differs from the property name.
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("dark_theme_scheduled", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("dark_theme_scheduled", JsonConvert.SerializeObject(value));
            }
        }

        public string ThemeScheduledStartTime
        {
            get
            {
                // Plain string; the default includes seconds (18:00:00), while Reset writes 18:00,
                // so readers of this value must accept both forms.
                return AppSettings.GetValueOrDefault("scheduled_start_time", "18:00:00");
            }
            set
            {
                AppSettings.AddOrUpdateValue("scheduled_start_time", value);
            }
        }

        public string ThemeScheduledEndTime
        {
            get
            {
                // Same format split as the start time: the default is 06:00:00 and the reset value
                // is 06:00.
                return AppSettings.GetValueOrDefault("scheduled_end_time", "06:00:00");
            }
            set
            {
                AppSettings.AddOrUpdateValue("scheduled_end_time", value);
            }
        }

        public bool ThemePromptDismissed
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("theme_prompt_dismissed", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("theme_prompt_dismissed", JsonConvert.SerializeObject(value));
            }
        }

        public bool HasSeenThemeScreen
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("has_seen_theme_screen", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("has_seen_theme_screen", JsonConvert.SerializeObject(value));
            }
        }

        public bool PureBlackModeEnabled
        {
            get
            {
                return JsonConvert.DeserializeObject<bool>(AppSettings.GetValueOrDefault("pure_black_mode_enabled", "false"));
            }
            set
            {
                AppSettings.AddOrUpdateValue("pure_black_mode_enabled", JsonConvert.SerializeObject(value));
            }
        }

        public int RateAppProgress
        {
            get
            {
                // Native int counter; Reset zeroes it.
                return AppSettings.GetValueOrDefault("rate_app_progress", 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue("rate_app_progress", value);
            }
        }
        public int RateAppAsked
        {
            get
            {
                // Reset leaves this unchanged, unlike RateAppProgress.
                return AppSettings.GetValueOrDefault("rate_app_asked", 0);
            }
            set
            {
                AppSettings.AddOrUpdateValue("rate_app_asked", value);
            }
        }
        public string Salt
        {
            get
            {
                // Plain string setting; Reset writes an empty string here.
                return AppSettings.GetValueOrDefault("profile_salt", "PROFILE_SALT_PLACEHOLDER");
            }
            set
            {
                AppSettings.AddOrUpdateValue("profile_salt", value);
            }
        }

        #endregion

        #region Static Properties

        public static Settings Current
        {
            get
            {
                // Created on first access and reused afterwards; apart from NumRecentDocuments,
                // all state lives in the shared store, not in the instance.
                return settings ?? (settings = new Settings());
            }
        }

        #endregion

        #region version number properties
        public string VersionString
        {
            get 
            {
                // Resolved through DependencyService on each read; the result is null when no
                // IEnvironment implementation is registered.
                var environment = DependencyService.Get<IEnvironment>();
                return environment?.GetVersionString();
            }
        }
        public string VersionNumber
        {
            get
            {
                // Resolved the same way as VersionString, so it is also null without a registered
                // IEnvironment.
                var environment = DependencyService.Get<IEnvironment>();
                return environment?.GetVersionNumber();
            }
        }
        #endregion

        /// <summary>
        /// Held only in memory, so it starts at 5 whenever the instance is created and is never
        /// written to the store.
        /// </summary>
        public int NumRecentDocuments { get; set; } = 5;

        /// <summary>
        /// Writes fixed values to most keys through their setters, one at a time;
        /// RecentlyLoggedOut, BiometricAuthType, FPDTheme, DocumentTypes, RateAppAsked and
        /// NumRecentDocuments are left as they are.
        /// </summary>
        public void Reset()
        {
            DigitsInPin = 0;
            Salt = string.Empty;
            LockedTime = null;
            FailedLoginAttempts = 0;
            FailedFingerprintLoginAttempts = 0;
            BiometricsIsEnrolled = false;
            AskedBiometricLogin = false;
            LastUsedRecordIndex = 0;
            SortByDocumentType = true;
            UsesTestEnvironment = false;
            UsesTestV2Environment = false;
            UsesDemoEnvironment = false;
            DemoAccountSignedIn = false;
            WelcomePageShown = false;
            DarkModeEnabled = false;
            DarkModeScheduled = false;
            BiometricsPromptDismissed = false;
            // These values omit the seconds that the getter defaults include.
            ThemeScheduledEndTime = "06:00";
            ThemeScheduledStartTime = "18:00";
            HasSeenThemeScreen = false;
            ThemePromptDismissed = false;
            PureBlackModeEnabled = false;
            UsesDOBAlt = false;
            RateAppProgress = 0;
        }
    }

    /// <summary>
    /// A named category with an on/off flag, held as plain data with no link to the store.
    /// </summary>
    public class DocumentCategoryFilter
    {
        public string Name { get; set; }
        public bool IsEnabled { get; set; }
    }
}
