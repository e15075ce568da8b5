/*
 * Activation dialog that prefills from a cached license state. It sends the typed key or email to
 * the license API with this machine's fingerprint. On success it stores the issued license file,
 * key and seat counts, then closes with DialogResult true. ShowCurrentLicense must run before
 * OnBuy for m_HasLicense to be set; OnBuy uses that flag to pick between a server account pack and
 * a plain purchase. API failures and exceptions are shown in the error text block, and the dialog
 * stays open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using ZalnoNia.Licensing;

namespace ZalnoNia
{
	/// <summary>
	/// Dialog for activating the app with a license key.
	/// </summary>
	public partial class FvcActivationDialog : Window
	{
		readonly FvcLicenseApiClient m_Api;
		readonly FvcMachineFingerprint m_Machine;
		/// <summary>
		/// True only after ShowCurrentLicense accepted a valid, non-trial key; it also swaps the
		/// buy link text.
		/// </summary>
		bool m_HasLicense;

		public FvcActivationDialog (FvcLicenseApiClient api, FvcMachineFingerprint machine)
		{
			this.InitializeComponent ();
			m_Api = api;
			m_Machine = machine;
		}

		/// <summary>
		/// Both seat counts stay 0 unless an activation succeeded.
		/// </summary>
		public int LicenseSeats { get; private set; }
		public int LicenseSeatsUsed { get; private set; }

		// Set after a successful activation so the caller can pick up the freshly
		// issued license (path + key + seat counts).
		public string ActivatedLicenseFile { get; private set; }
		public string ActivatedKey { get; private set; }

		public void ShowCurrentLicense (FvcLicenseState state)
		{
			if (state == null || string.IsNullOrEmpty (state.Key))
				return;
			// Only prefill when the cached state is valid or a trial.
			if (state.Status != FvcLicenseStatus.Valid && state.Status != FvcLicenseStatus.Trial)
				return;
			string fmt = Application.Current.TryFindResource ("FvcActivate_AlreadyActive") as string
				?? "This computer is already activated with license {0}.";
			txt_current.Text = string.Format (fmt, state.Key);
			txt_current.Visibility = Visibility.Visible;
			// A trial key is named in the message but not copied into the input, so the user still
			// types a real key or email.
			if (!state.IsTrial)
				txt_key_or_email.Text = state.Key;

			// Show the entitlement (seats / user accounts) the current license grants.
			ShowEntitlement (state);
			if (!state.IsTrial) {
				m_HasLicense = true;
				txt_buy_link.Text = Application.Current.TryFindResource ("FvcActivate_AddServerAccountsLink") as string
					?? "Add more accounts to your server";
			}
		}

		/// <summary>
		/// Builds one sentence for each payload value that is present and joins them with two
		/// spaces. For example, Seats 3 and MaxUsers 5 give "Runs on 3 computer(s).  A server on
		/// this license can host 5 user account(s)." With neither value, the entitlement text stays
		/// hidden.
		/// </summary>
		void ShowEntitlement (FvcLicenseState state)
		{
			FvcLicensePayload payload = state.Payload;
			if (payload == null)
				return;
			var lines = new List<string> ();
			if (payload.Seats.HasValue) {
				string fmt = Application.Current.TryFindResource ("FvcActivate_EntitlementComputers") as string
					?? "Runs on {0} computer(s).";
				lines.Add (string.Format (fmt, payload.Seats.Value));
			}
			if (payload.MaxUsers.HasValue) {
				string fmt = Application.Current.TryFindResource ("FvcActivate_EntitlementAccounts") as string
					?? "A server on this license can host {0} user account(s).";
				lines.Add (string.Format (fmt, payload.MaxUsers.Value));
			}
			if (lines.Count == 0)
				return;
			txt_entitlement.Text = string.Join ("  ", lines);
			txt_entitlement.Visibility = Visibility.Visible;
		}

		async void OnActivate (object sender, RoutedEventArgs e)
		{
			string input = txt_key_or_email.Text.Trim ();
			if (input.Length == 0)
				return;
			// Disabling the button blocks a second click while the request is awaited; finally
			// re-enables it after success, failure or exception.
			btn_activate.IsEnabled = false;
			try {
				FvcApiResult result;
				// Any input containing "@" is sent as an email; everything else is sent as a
				// license key.
				if (input.Contains ("@"))
					result = await m_Api.ActivateByEmailAsync (input, m_Machine);
				else
					result = await m_Api.ActivateByKeyAsync (input, m_Machine);

				if (result.Ok) {
					ActivatedLicenseFile = result.LicenseFile;
					ActivatedKey = result.Key;
					LicenseSeats = result.Seats;
					LicenseSeatsUsed = result.SeatsUsed;
					this.DialogResult = true;
					this.Close ();
				} else {
					ShowError (FvcLicenseErrors.ToUserMessage (result));
				}
			} catch (Exception ex) {
				ShowError (ex.Message);
			} finally {
				btn_activate.IsEnabled = true;
			}
		}

		// "Enter" inside the textbox triggers Activate.
		void OnInputKeyDown (object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter) {
				// KeyEventArgs derives from RoutedEventArgs, so the click handler can be reused
				// directly.
				OnActivate (sender, e);
			}
		}

		void OnCancel (object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close ();
		}

		async void OnBuy (object sender, RoutedEventArgs e)
		{
			// Build the buy URL from whatever's typed and open it; the user
			// activates explicitly afterwards via "Activate now".
			try {
				string url = null;
				string cachedLicenseKey = txt_key_or_email.Text.Trim ();
				if (m_HasLicense) {
					// Only text longer than five characters is sent to request a buy session. A
					// shorter entry, or an empty URL in reply, falls back to the fixed link from
					// ProgramConfiguration.
					if (cachedLicenseKey.Length > 5)
						url = await m_Api.CreateBuySessionUrlAsync (cachedLicenseKey, "fvc-server-5-user-pack");
					if (string.IsNullOrEmpty (url))
						url = ProgramConfiguration.MakeServerUpgradeLink ();
				} else {
					if (cachedLicenseKey.Length > 5)
						url = await m_Api.CreateBuySessionUrlAsync (cachedLicenseKey, null);
					if (string.IsNullOrEmpty (url))
						url = ProgramConfiguration.MakeBuyLink ();
				}
				// UseShellExecute makes the system open the URL with its default handler, such as
				// the browser.
				Process.Start (new ProcessStartInfo { FileName = url, UseShellExecute = true });
			} catch (Exception ex) {
				ShowError (ex.Message);
			}
		}

		/// <summary>
		/// Replaces any earlier message, and the error block stays visible afterwards.
		/// </summary>
		void ShowError (string message)
		{
			txt_error.Text = message;
			txt_error.Visibility = Visibility.Visible;
		}
	}
}
