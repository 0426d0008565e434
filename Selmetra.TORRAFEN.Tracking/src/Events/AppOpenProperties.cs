/*
 * Payload of the app-open event. Tracker.OnAppOpen fills it with runtime, culture, screen and
 * hardware details, plus the caller's version, activation flag and language. System.Text.Json then
 * serializes it under the short keys given by the attributes. All hardware and OS values are held
 * as strings. A group whose lookup fails in OnAppOpen leaves its properties null, and they are
 * written as JSON null.
 */
using System;
using System.Text.Json.Serialization;
using Selmetra.TORRAFEN.Tracking.Events.Base;

namespace Selmetra.TORRAFEN.Tracking.Events
{
    /// <summary>
    /// app open properties
    /// </summary>
    internal class AppOpenProperties : TrackProperties
    {
        /// <summary>
        /// Passed through unchanged from the activated argument of OnAppOpen.
        /// </summary>
        [JsonPropertyName("activated")]
        public bool Activated { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonPropertyName("net-os")]
        public string OsVersionNet { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonPropertyName("net-sp")]
        public string ServicePackNet { get; set; }

        /// <summary>
        /// Filled from OsInfo together with version, build, architecture and both RAM values, so
        /// these six fail or succeed together.
        /// </summary>
        [JsonPropertyName("os")]
        public string Os { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonPropertyName("os-ver")]
        public string OsVersion { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonPropertyName("os-build")]
        public string OsBuild { get; set; }

        // ReSharper disable once InconsistentNaming
        [JsonPropertyName("os-arch")]
        public string OsArchitecture { get; set; }

        /// <summary>
        /// Set from the OsInfo RAM value through ToString.
        /// </summary>
        [JsonPropertyName("ram")]
        public string RamTotal { get; set; }

        [JsonPropertyName("ram-free")]
        public string RamFree { get; set; }

        [JsonPropertyName("cpu")]
        public string Cpu { get; set; }

        [JsonPropertyName("ver")]
        public string Version { get; set; }

        /// <summary>
        /// CultureInfo names such as "en-US" for the current, UI and installed cultures.
        /// </summary>
        [JsonPropertyName("culture")]
        public string CurrentCulture { get; set; }

        [JsonPropertyName("culture-ui")]
        public string CurrentUiCulture { get; set; }

        [JsonPropertyName("culture-installed")]
        public string InstalledUICulture { get; set; }

        /// <summary>
        /// The primary screen's width and height with fractions truncated, joined by "x", e.g.
        /// "1920x1080".
        /// </summary>
        [JsonPropertyName("screen")]
        public string ScreenSize { get; set; }

        [JsonPropertyName("screen-virt")]
        public string ScreenSizeVirtual { get; set; }

        [JsonPropertyName("model")]
        public string ComputerModel { get; set; }

        [JsonPropertyName("manufacturer")]
        public string ComputerManufacturer { get; set; }

        [JsonPropertyName("language")]
        public string Language { get; set; }
    }
}
