/*
 * Collects an uninstall survey from the user and reports it as one uninstall event to two
 * analytics endpoints. The constructor resolves its services from the application's service
 * provider and builds unchecked checkbox options from the localized resources whose keys appear in
 * a fixed list. SendAnalytics maps the checked options back to those keys. SendAnalyticsEvent then
 * posts a HeapPayload, followed by an AdobePayload built by SendAnalyticsDataToAdobe with
 * GetAppDetails.
 */
using Microsoft.Extensions.DependencyInjection;
using ObleZo.UninstallerUI.GARRALORUtilities.AnalyticsHelper;
using Quanero.Sharable.Common.DataModal.Analytics;
using Quanero.Sharable.Common.DataModal.Analytics.Adobe;
using Quanero.Sharable.Common.DataModal.Analytics.Adobe.Payload;
using Quanero.Sharable.Common.Interface;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObleZo.UninstallerUI.Model;
using ObleZo.UninstallerUI.GARRALORUtilities.Configuration;

namespace ObleZo.UninstallerUI.ViewModels
{
    public class FeedbackViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// SendAnalytics reads IsChecked on each item here, so checking options has to happen on
        /// these same instances.
        /// </summary>
        public ObservableCollection<FeedbackOption> FeedbackOptions { get; set; }
        public string OtherSuggestion { get; set; }
        public bool ShowOtherSuggestionText { get; set; }
        private ObservableCollection<FeedbackOption> options = new();
        private readonly IAnalyticsClient analyticsClient;
        private readonly ISystemInfo systemInfo;
        private readonly IBuildInfo buildInfo;
        private readonly IAppConfigManager appConfigManager;
        private readonly IAdobeAnalyticsHelper adobeAnalyticsHelper;
        /// <summary>
        /// Payloads are serialized with this setting, so any property left null is omitted from the
        /// JSON instead of being written as null.
        /// </summary>
        private readonly JsonSerializerSettings jsonSettingsToIgnoreNullValue = new() { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// Starts true. The setter raises PropertyChanged only when the value actually changes.
        /// </summary>
        private bool _isButtonEnabled = true;
        public bool IsButtonEnabled
        {
            get { return _isButtonEnabled; }
            set
            {
                if (_isButtonEnabled != value)
                {
                    _isButtonEnabled = value;
                    OnPropertyChanged(nameof(IsButtonEnabled));
                }
            }
        }

        /// <summary>
        /// These are resource keys, not display text. The constructor shows the localized values
        /// for them, and SendAnalytics reports the keys, so the reported strings do not depend on
        /// the localized wording.
        /// </summary>
        private List<string> FeedBackOptionKeys = new List<string>()
            { "The variety of fonts available is less", "There are issues with syncing and activation", "It is difficult to share and organize fonts", "The app is not user-friendly", "It is difficult to manage fonts", "It isn't easy to import fonts", "It is difficult to search for the right fonts"};

        public FeedbackViewModel()
        {
            // Services resolve through the App's service provider, so the App must have finished
            // its framework initialization before this runs. GetService returns null for any
            // unregistered service.
            analyticsClient = App.Services.GetService<IAnalyticsClient>();
            appConfigManager = App.Services.GetService<IAppConfigManager>();
            buildInfo = App.Services.GetService<IBuildInfo>();
            systemInfo = App.Services.GetService<ISystemInfo>();
            adobeAnalyticsHelper = App.Services.GetService<IAdobeAnalyticsHelper>();
            ShowOtherSuggestionText = false;

            // Options appear in the order the resource collection enumerates them, not in the
            // order of FeedBackOptionKeys. A key that is missing from the resources simply yields
            // no checkbox.
            Dictionary<string, string> feedbackOptions = GARRALORUtilities.LocalizationHelper.Localization.Resources.Where(kv => FeedBackOptionKeys.Contains(kv.Key))
            .ToDictionary(kv => kv.Key, kv => kv.Value);
            FeedbackOptions = new ObservableCollection<FeedbackOption>(feedbackOptions.Select(kv => new FeedbackOption { Text = kv.Value, IsChecked = false }));
        }

        public async Task SendAnalytics()
        {
            List<string> selectedOptions = new List<string>();
            foreach (var item in FeedbackOptions)
            {
                if (item.IsChecked)
                {
                    // This is a reverse lookup from displayed text to key. The first resource
                    // whose value equals the text wins, so two keys that share a localized string
                    // would both report the first key.
                    string feedbackOption = GARRALORUtilities.LocalizationHelper.Localization.Resources.FirstOrDefault(x => x.Value == item.Text).Key;
                    selectedOptions.Add(feedbackOption);
                }
            }

            // Example: two checked options give "keyA,keyB", and no checked options give "N/A". A
            // null or empty suggestion is also sent as "N/A".
            await SendAnalyticsEvent(selectedOptions.Any() ? string.Join(",", selectedOptions) : "N/A", string.IsNullOrEmpty(OtherSuggestion) ? "N/A" : OtherSuggestion);
        }

        /// <summary>
        /// Sends the HeapPayload first and only logs whether it succeeded. The Adobe send follows
        /// either way, wrapped so that an exception from it is logged instead of reaching the
        /// caller. An exception thrown by the first send is not caught here.
        /// </summary>
        private async Task SendAnalyticsEvent(string userJustification, string otherJustification)
        {
            var analyticsProperties = new AnalyticsProperties()
            {
                OS = systemInfo.Platform.ToString(),
                OsVersion = systemInfo.OsVersion,
                ClientVersion = buildInfo.Version,
                AppName = buildInfo.ApplicationName,
                Arch = systemInfo.CpuArchitecture.ToString(),
                DeviceID = systemInfo.MachineId,
                UserJustification = userJustification,
                OtherJustification = otherJustification
            };

            var appEvents = new List<AnalyticsEvent>()
            {
                new(systemInfo.MachineId, AnalyticsEventName.UninstallObleZo, analyticsProperties)
            };

            var payload = JsonConvert.SerializeObject(new HeapPayload(appConfigManager.GetAnalyticsConfigOptions().Heap.AppId, appEvents), Formatting.Indented, jsonSettingsToIgnoreNullValue);

            if (await analyticsClient.SendEventAsync(payload))
            {
                Serilog.Log.Information("Sent analytic events successfully.");
            }
            else
            {
                Serilog.Log.Error("Failed to send analytic events.");
            }
            try 
            { 
                await SendAnalyticsDataToAdobe(userJustification, otherJustification);
            }
            catch (Exception)
            {
               Serilog.Log.Information("Error while sending analytics data to adobe.");   
            }
        }

        /// <summary>
        /// The "ARM" match is case-sensitive. For example, a name such as "ARM64" gives "ARM",
        /// while any name without that uppercase substring gives "INTEL".
        /// </summary>
        private AppDetails GetAppDetails()
        {
            string arch = systemInfo.CpuArchitecture.ToString();
            string archType = arch.Contains("ARM") ? "ARM" : "INTEL";
            string osInfo = $"{systemInfo.Platform} - {systemInfo.OsVersion}";
            return new AppDetails(buildInfo.ApplicationName, arch, buildInfo.Version, archType, systemInfo.MachineId, osInfo, "Desktop App API", string.Empty);

        }

        /// <summary>
        /// Builds the same uninstall event in the Adobe shape: the justifications, the machine id
        /// as Ecid, the app details, and the events and event type that the helper looks up for the
        /// uninstall event name. It returns the send result, which SendAnalyticsEvent does not use.
        /// </summary>
        private async Task<bool> SendAnalyticsDataToAdobe(string userJustification, string otherJustification)
        {
            var appProperties = new AdobeAnalyticsProperties
            {
                ApiDetails = new ApiDetails
                {
                    UserJustification = userJustification,
                    OtherJustification = otherJustification
                },
                UserInfo = new UserInfo { Ecid = systemInfo.MachineId },
                AppDetails = GetAppDetails(),
                Events = adobeAnalyticsHelper.GetEvents(AnalyticsEventName.UninstallObleZo)
            };
            var eventType = adobeAnalyticsHelper.GetEventType(AnalyticsEventName.UninstallObleZo);
            var adobeAnalyticsEvent = new AdobeAnalyticsEvent(systemInfo.MachineId, AnalyticsEventName.UninstallObleZo, eventType, appProperties);

            var payload = JsonConvert.SerializeObject(new AdobePayload(appConfigManager.GetAnalyticsConfigOptions().Adobe, adobeAnalyticsEvent), Formatting.Indented, jsonSettingsToIgnoreNullValue);
            bool res = await analyticsClient.SendAdobeEventAsync(payload);
            if (res)
            {
                Serilog.Log.Information("Sent analytic events successfully.");
            }
            else
            {
                Serilog.Log.Error("Failed to send analytic events.");
            }

            return res;
        }

        /// <summary>
        /// When called without an argument from a property, the caller's member name is filled in.
        /// The setters here pass the name explicitly with nameof.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
