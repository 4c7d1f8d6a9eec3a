/*
 * A wizard page that shows the component profile's device configurations, lets the user edit them,
 * checks them and writes them to config.json in the agent install folder before moving on to the
 * installation step. The constructor fills DeviceList from the profile's device array, and the COM
 * port focus handlers write into the device object held in each text box's Tag. When Next is
 * clicked, the page copies the source serial into every device, validates them all and saves only
 * when no fault is found. COM values are kept with the "COM" prefix, which is hidden only while
 * the box has focus.
 */
using Telsarel.Libraries.Dynamic;
using Telsarel.Libraries.Logging;
using Telsarel.Services.Welbetor.Installer;
using Telsarel.Services.Welbetor.Libraries;
using Telsarel.Services.Welbetor.Libraries.Entities;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TextBox = System.Windows.Controls.TextBox;

namespace Telsarel.Services.Welbetor.Installer.UiHost
{
    public partial class DeviceDetailsPage : BasePage
	{
	    private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

	    private const int ApiTidMaxLength = 32;
	    private const int ComPortMaxLength = 5;
	    private const string ComPortPrefix = "COM";
	    private const int ComPortMinValue = 1;
	    private const int ComPortMaxValue = 99;
	    private const int EthernetPortMinValue = 1;
	    private const int EthernetPortMaxValue = 65535;

	    private bool IsNextButtonEnabled;

	    public DeviceDetailsPage()
		{
			InitializeComponent();

		    var componentFromProperties = App.GetComponentProfileFromProperties();

		    DeviceList.ItemsSource = componentFromProperties.Config.deviceConfig.device;
		}

	    private void Back_Button_Click(object sender, RoutedEventArgs e)
	    {
	        NavigationService?.GoBack();
	    }

	    private void Close_Button_Click(object sender, RoutedEventArgs e)
	    {
	        Application.Current.Shutdown();
	    }

		private void Next_Button_Click(object sender, RoutedEventArgs e)
		{
		    try
		    {
                Logger.Info("User clicked Next... Processing data and moving to next step in the wizard.");

		        var installerRuntime = App.GetInstallerRuntimeFromResources();
		        var installation = App.GetInstallationFromProperties();
		        var profile = App.GetComponentProfileFromProperties();

		        var configItems = profile.Config.deviceConfig.device;

		        // Every device gets the same trimmed serial, replacing any earlier value. This
		        // runs before validation, so an empty box gives one "required" error per device.
		        foreach (var deviceConfig in configItems)
		        {
		            deviceConfig.sourceSerialNumber = SourceSerial.Text.Trim();
		        }

		        // The dynamic device array is viewed as IEnumerable<object> so that
		        // ValidateDeviceList can index it and turn each entry into a JObject.
		        var devices = (profile.Config.deviceConfig.device as IEnumerable<object>).ToList();

		        var errors = ValidateDeviceList(devices);

		        // All faults go into one warning, one per line, and the method returns, so nothing
		        // is saved and the page stays open.
		        if (errors.Count > 0)
		        {
		            var sb = new StringBuilder();
		            errors.ForEach(error => { sb.AppendLine(error); });
		            ShowWarning(sb.ToString(), null, "Invalid Values Found");
		            return;
		        }

                string agentInstallLocation = DynamicHelper.GetValueOrDefault<string>(installation.Manifest, "agent.installLocation");

                if (string.IsNullOrWhiteSpace(agentInstallLocation))
                {
                    ShowErrorAndExit("The agent install location is null or whitespace. This is invalid.");
                }

                // With a blank location, Path.Combine would give just "config.json", a relative
                // path, which is why the blank check comes first.
                var filePath = System.IO.Path.Combine(agentInstallLocation, "config.json");

		        installerRuntime.StoreDeviceConfigurations(filePath, profile.Config.deviceConfig.device, profile);

                var nextPage = new ProcessInstallationPage();

		        NavigationService?.Navigate(nextPage);
		    }
		    catch (Exception ex)
		    {
		        // The exception is sent to Sentry together with the log file path and then
		        // rethrown, so it still leaves the click handler.
		        SentryLogger.CaptureException(ex, App.LogFilePath);
		        Logger.Error(ex.Message, ex);
		        throw;
		    }
		}

		/// <summary>
		/// Removes every "COM" so the user edits only the number, for example "COM3" becomes "3".
		/// </summary>
		private void Comm_OnGotFocus(object sender, RoutedEventArgs e)
		{
			(sender as TextBox).Text = (sender as TextBox).Text.Replace(ComPortPrefix, "");
		}

		private void Comm_OnLostFocus(object sender, RoutedEventArgs e)
		{
			var comPortTextBox = sender as TextBox;
			dynamic deviceConfig = ((TextBox)sender).Tag;

			// Puts the prefix back, so " 7" becomes "COM7". An empty box becomes "COM", which
			// ValidateDeviceList treats as no COM port.
			comPortTextBox.Text = ComPortPrefix + comPortTextBox.Text.Trim();

			// The Tag is used as the device being edited, so its connection.portNumber gets the
			// prefixed value.
			deviceConfig.connection.portNumber = comPortTextBox.Text.Trim();
		}
	    
	    private void NumericOnlyInput(object sender, TextCompositionEventArgs e)
	    {
	        var digitUsingRegex = new Regex("[^0-9]+");
	        // Setting Handled to true blocks the typed text when it contains any character that is
	        // not a digit.
	        e.Handled = digitUsingRegex.IsMatch(e.Text);
	    }

	    private void IpAddressInput(object sender, TextCompositionEventArgs e)
	    {
	        var validInputRegex = new Regex("[^0-9.]+");
	        // Only digits and dots are let through. The dotted address form is not checked here.
	        e.Handled = validInputRegex.IsMatch(e.Text);
	    }

	    /// <summary>
	    /// One message per fault: the source serial and the API TID are required, the TID has at
	    /// most 32 characters, a COM port (when set) is COM1 to COM99 and an Ethernet port (when
	    /// set) is 1 to 65535.
	    /// </summary>
	    private List<string> ValidateDeviceList(List<object> devices)
	    {
	        var errors = new List<string>();

	        for (var i = 0; i < devices.Count; i++)
	        {
	            // Each device is read by JSON path, whatever its runtime type. A missing field
	            // gives null through ?. and counts as empty.
	            var device = JObject.FromObject(devices[i]);
	            var name = $"Device {i + 1}";

	            if (string.IsNullOrWhiteSpace(device.SelectToken("sourceSerialNumber")?.ToString()))
	                errors.Add($"{name}: the source serial number is required.");

	            // The API TID is taken from terminalList and trimmed before the length check, so "
	            // ab " counts as 2 characters.
	            var apiTid = device.SelectToken("terminalList")?.ToString().Trim();
	            if (string.IsNullOrEmpty(apiTid))
	                errors.Add($"{name}: the API TID is required.");
	            else if (apiTid.Length > ApiTidMaxLength)
	                errors.Add($"{name}: the API TID cannot be longer than {ApiTidMaxLength} characters.");

	            // A COM box left empty reads as the bare prefix (see Comm_OnLostFocus): no COM port.
	            var comPort = device.SelectToken("connection.portNumber")?.ToString().Trim();
	            // "COM12" passes. "COM100" fails on length (6 > 5), "COM0" fails on range, and
	            // "com5" fails the prefix check.
	            if (!string.IsNullOrEmpty(comPort) && comPort != ComPortPrefix &&
	                (comPort.Length > ComPortMaxLength || !comPort.StartsWith(ComPortPrefix) ||
	                 !int.TryParse(comPort.Substring(ComPortPrefix.Length), out var comNumber) ||
	                 comNumber < ComPortMinValue || comNumber > ComPortMaxValue))
	                errors.Add($"{name}: the COM port must be {ComPortPrefix}{ComPortMinValue} to {ComPortPrefix}{ComPortMaxValue}.");

	            var ethernetPort = device.SelectToken("connection.port")?.ToString().Trim();
	            // "8080" passes. "0" and "70000" fail on range, and "80a" fails to parse.
	            if (!string.IsNullOrEmpty(ethernetPort) &&
	                (!int.TryParse(ethernetPort, out var portNumber) ||
	                 portNumber < EthernetPortMinValue || portNumber > EthernetPortMaxValue))
	                errors.Add($"{name}: the port must be {EthernetPortMinValue} to {EthernetPortMaxValue}.");
	        }

	        // An empty list means every device passed.
	        return errors;
	    }
	}
}
