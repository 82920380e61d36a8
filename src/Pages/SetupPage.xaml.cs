/*
 * Activates the app in one of two ways: by linking a licence number that is checked against a
 * remote lookup, or by standalone setup after a mobile confirmation step. Both ways clear the
 * settings table, save one SettingsModel, copy the same values into App's static fields and then
 * replace the main page with AppShell. The standalone way needs this order: Send OTP stores a code
 * in _generatedCode, Verify compares the entry with it and sets _mobileVerified, and only then
 * does Activate proceed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Newtonsoft.Json;
using solver.mandi.shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace solver.mandi.app.ui.Pages;

public partial class SetupPage : ContentPage
{
	/// <summary>
	/// Set only by OnVerifyOtpClicked and never cleared, so after one success the activate gate
	/// stays open for the life of the page.
	/// </summary>
	private bool _mobileVerified = false;
	/// <summary>
	/// Each Send OTP overwrites this, so only the most recent code passes verification.
	/// </summary>
	private string _generatedCode = "";

	public SetupPage()
	{
		InitializeComponent();
		// The chosen text is saved as NatureOfBusiness and becomes App.UserRole on the standalone
		// path.
		NatureOfBusinessPicker.Items.Add("Commission Agent");
		NatureOfBusinessPicker.Items.Add("Farmer (Grower)");
		NatureOfBusinessPicker.Items.Add("Retailer");
	}

	// ── CONNECT TO SOFTWARE ──────────────────────────────────────────────────
	private async void OnConnectToSoftwareClicked(object sender, EventArgs e)
	{
		// A null Text becomes "", so the checks below need no separate null handling.
		var licenseNo = LicenseNoEntry.Text?.Trim() ?? "";
		var partnerCode = PartnerCodeEntry.Text?.Trim() ?? "";

		if (string.IsNullOrWhiteSpace(licenseNo) || string.IsNullOrWhiteSpace(partnerCode))
		{
			await DisplayAlert("Error", "Enter both License No. and Partner Code", "OK");
			return;
		}

		// Disabling the button blocks a second request while this one is awaited; the finally
		// block re-enables it on every exit, including the early returns inside try.
		ConnectBtn.IsEnabled = false;
		ConnectBtn.Text = "Connecting...";

		try
		{
			var url = $"https://api.example/crm/json.php?fetch=getpcode&scratchcardno={licenseNo}";

			// A timeout or a non-success status makes GetStringAsync throw, which the catch
			// reports as a connection failure.
			using var client = new HttpClient();
			client.Timeout = TimeSpan.FromSeconds(20);

			var json = await client.GetStringAsync(url);
			// The response is read as a JSON array and only its first element is used; null or an
			// empty array counts as an invalid licence.
			var results = JsonConvert.DeserializeObject<List<ScratchCardResponse>>(json);
			var data = results?.FirstOrDefault();

			if (data == null)
			{
				await DisplayAlert("Error", "Invalid License Number", "OK");
				return;
			}

			// Ordinal, case-sensitive match: the entry is trimmed but the server value is not, so
			// "ab12" does not match "AB12".
			if (data.partnercode != partnerCode)
			{
				await DisplayAlert("Error", "Partner Code does not match", "OK");
				return;
			}

			var settings = new SettingsModel
			{
				LicNo = licenseNo,
				PartnerCode = partnerCode,
				CompanyName = data.companyname,
				Address = data.address?.Trim(),
				City = data.city?.Trim(),
				MobileNumber = data.mobile?.Trim(),
				IsActivated = true,
				IsStandAlone = false,
				url = ""
			};

			// Deleting before saving keeps the table at a single settings row.
			await App.Database.DeleteAllAsync("settings");
			await App.Database.SaveAsync(settings);

			App.LicenseNo = licenseNo;
			App.isStandAlone = false;
			App.CompanyName = data.companyname;
			App.City = data.city?.Trim();
			App.MobileNumber = data.mobile?.Trim();

			await DisplayAlert("Success", "App activated successfully", "OK");

			// The finally block still runs after the page is replaced and resets the button.
			Application.Current.MainPage = new AppShell();
		}
		catch (Exception ex)
		{
			await DisplayAlert("Connection Failed", $"Could not connect: {ex.Message}", "OK");
		}
		finally
		{
			ConnectBtn.IsEnabled = true;
			ConnectBtn.Text = "⇄  Connect to Software";
		}
	}

	// ── SEND OTP ─────────────────────────────────────────────────────────────
	private async void OnSendOtpClicked(object sender, EventArgs e)
	{
		var mobile = MobileEntry.Text?.Trim() ?? "";
		var company = CompanyNameEntry.Text?.Trim() ?? "";
		var city = CityEntry.Text?.Trim() ?? "";
		var nature = NatureOfBusinessPicker.SelectedItem?.ToString() ?? "";

		// Only the length is checked, so any text of 10 or more characters passes.
		if (mobile.Length < 10) { await DisplayAlert("Error", "Enter a valid 10-digit mobile number.", "OK"); return; }
		if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(city) || string.IsNullOrWhiteSpace(nature))
		{
			await DisplayAlert("Error", "Please fill Company Name, City, and Nature of Business first.", "OK");
			return;
		}

		SendOtpBtn.IsEnabled = false;
		OtpStatusLabel.IsVisible = true;
		OtpStatusLabel.TextColor = Colors.Gray;
		OtpStatusLabel.Text = "Connecting...";

		// This local code is kept unless the server returns success with a code of exactly 4
		// characters, for example {"code":"7K2Q"}; {"code":"12345"} keeps the local one.
		string code = GenerateCode(); // fallback

		try
		{
			using var client = new HttpClient();
			client.Timeout = TimeSpan.FromSeconds(10);

			var payload = new FormUrlEncodedContent(new[]
			{
				new KeyValuePair<string, string>("company", company),
				new KeyValuePair<string, string>("address", AddressEntry.Text?.Trim() ?? ""),
				new KeyValuePair<string, string>("city", city),
				new KeyValuePair<string, string>("mobile", mobile),
				new KeyValuePair<string, string>("nature", nature)
			});

			var response = await client.PostAsync(
				"https://api.example/mandiapp/registerstandalone.php", payload);

			if (response.IsSuccessStatusCode)
			{
				var json = await response.Content.ReadAsStringAsync();
				// With a dynamic JObject, a missing "code" gives null, which becomes "" and leaves
				// the fallback in place.
				dynamic d = JsonConvert.DeserializeObject(json);
				string serverCode = d?.code?.ToString() ?? "";
				if (serverCode.Length == 4) code = serverCode;
			}
		}
		catch { /* use fallback */ }

		_generatedCode = code;

		OtpStatusLabel.Text = "Sending OTP...";
		await Task.Delay(2600);

		OtpEntry.Text = code;
		OtpSection.IsVisible = true;
		OtpStatusLabel.Text = "OTP received ✓";
		OtpStatusLabel.TextColor = Colors.Green;
	}
	// ── VERIFY OTP ───────────────────────────────────────────────────────────
	private async void OnVerifyOtpClicked(object sender, EventArgs e)
	{
		var entered = OtpEntry.Text?.Trim() ?? "";
		// Exact, case-sensitive comparison after trimming the entry.
		if (entered != _generatedCode)
		{
			await DisplayAlert("Error", "Invalid OTP. Please try again.", "OK");
			return;
		}

		_mobileVerified = true;
		OtpSection.IsVisible = false;
		// Locking the number means the verified mobile is the one saved on activation.
		MobileEntry.IsEnabled = false;
		SendOtpBtn.IsEnabled = false;
		OtpStatusLabel.Text = "✓ Mobile verified";
		OtpStatusLabel.TextColor = Colors.Green;
		ActivateStandaloneBtn.IsEnabled = true; // unlock the button
	}

	// ── ACTIVATE STANDALONE ──────────────────────────────────────────────────
	private async void OnActivateStandaloneClicked(object sender, EventArgs e)
	{
		if (!_mobileVerified)
		{
			await DisplayAlert("Error", "Please verify your mobile number first.", "OK");
			return;
		}

		var company = CompanyNameEntry.Text?.Trim();
		var address = AddressEntry.Text?.Trim();
		var city = CityEntry.Text?.Trim();
		var mobile = MobileEntry.Text?.Trim();
		var nature = NatureOfBusinessPicker.SelectedItem?.ToString();

		// Address and nature may still be null here; nature is saved as null but App.UserRole
		// falls back to "Standalone".
		if (string.IsNullOrWhiteSpace(company) || string.IsNullOrWhiteSpace(city))
		{
			await DisplayAlert("Error", "Company name and city are required.", "OK");
			return;
		}

		var settings = new SettingsModel
		{
			LicNo = "STANDALONE",
			PartnerCode = "LOCAL",
			CompanyName = company,
			Address = address,
			City = city,
			MobileNumber = mobile,
			NatureOfBusiness = nature,
			IsActivated = true,
			IsStandAlone = true,
			url = ""
		};

		await App.Database.DeleteAllAsync("settings");
		await App.Database.SaveAsync(settings);

		App.LicenseNo = "STANDALONE";
		App.isStandAlone = true;
		App.CompanyName = company;
		App.City = city;
		App.MobileNumber = mobile;
		App.UserRole = nature ?? "Standalone";

		Application.Current.MainPage = new AppShell();
	}

	// ── LICENSE LOOKUP MODEL ─────────────────────────────────────────────────
	private class ScratchCardResponse
	{
		[JsonProperty("companyname")] public string companyname { get; set; }
		[JsonProperty("address")] public string address { get; set; }
		[JsonProperty("city")] public string city { get; set; }

		/// <summary>
		/// The JSON values land in these raw properties; the JsonIgnore getters below only expose
		/// them and stay out of serialization.
		/// </summary>
		[JsonProperty("mobile")] public string mobileRaw { get; set; }
		[JsonProperty("partnercode")] public string partnercodeRaw { get; set; }

		[JsonIgnore] public string mobile { get => mobileRaw?.ToString(); }
		[JsonIgnore] public string partnercode { get => partnercodeRaw?.ToString(); }
	}

	// ── OTP GENERATION ───────────────────────────────────────────────────────
	private static string GenerateCode()
	{
		const string chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"; // no O/0/I/1
		// The alphabet has 32 symbols, and each of the 4 positions takes a uniform index in [0,
		// 32) from the cryptographic generator, giving 32^4 = 1,048,576 possible codes.
		return new string(Enumerable.Range(0, 4)
			.Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)])
			.ToArray());
	}
}
