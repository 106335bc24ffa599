/*
 * Backs the settings panel's buttons: social sign-in, closing, music and sound toggles, and links
 * for support, terms and privacy. Show copies the stored sound settings into the toggles before
 * activating the panel, and the toggle handlers write the toggle states back. The support button
 * builds a mailto URI with a URL-escaped subject and body. The body holds blank lines for the
 * player's text, followed by the time, versions, player ID, name, device and OS.
 */
using System;
using System.Text;
using Assets.Scripts.Managers;
using Assets.Scripts.Networking.Meta;
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanelUI : MonoBehaviour
{
	[SerializeField]
	private Toggle _musicToggleButton;

	[SerializeField]
	private Toggle _soundToggleButton;

	public void SocialConnectClicked()
	{
		// The result is only logged; the panel doesn't change on success or failure.
		CobraSocialGameServicesManager.Authenticate(SocialAuthenticationCallback);
	}

	private void SocialAuthenticationCallback(bool didAuthenticate)
	{
		Debug.LogFormat("Social game services, authenticated: {0}", didAuthenticate);
	}

	public void CloseSettingsPanel()
	{
		gameObject.SetActive(false);
	}

	public void ToggleMusic()
	{
		SoundManager.IsMusicOn.Value = _musicToggleButton.isOn;
	}

	public void ToggleSound()
	{
		SoundManager.IsSoundFxOn.Value = _soundToggleButton.isOn;
	}

	private void UpdateToggleButtons()
	{
		_musicToggleButton.isOn = SoundManager.IsMusicOn;
		_soundToggleButton.isOn = SoundManager.IsSoundFxOn;
	}

	public void Show()
	{
		// Refreshing first means the toggles show the current settings the moment the panel
		// appears.
		UpdateToggleButtons();
		gameObject.SetActive(true);
	}

	private string EscapeUrl(string url)
	{
		return WWW.EscapeURL(url);
	}

	public void OnClickedSupport()
	{
		string email = "support@studio.example";
		string subject = EscapeUrl("Godzill.io support request");
		
		var stringBuilder = new StringBuilder();
		AddEmailLine(stringBuilder, "In English, please describe your issue below:");
		AddEmailLine(stringBuilder, string.Empty);
		AddEmailLine(stringBuilder, string.Empty);
		AddEmailLine(stringBuilder, string.Empty);
		
		AddEmailLine(stringBuilder, "Please do not remove the text below this line");
		AddEmailLine(stringBuilder, "=============================================");
		
		AddEmailLine(stringBuilder, "UTC Time: {0}", DateTime.UtcNow);
		AddEmailLine(stringBuilder, "Game Version: {0} ({1})", StaticConfigurationManager.BuildConfiguration.BundleVersion, StaticConfigurationManager.SharedConfiguration.GameVersion);
		AddEmailLine(stringBuilder, "Game ID: {0}", MetaServerWrapper.LoginResponse.PlayerId);
		AddEmailLine(stringBuilder, "In game name: {0}", MetaServerWrapper.LoginResponse.Name);
		AddEmailLine(stringBuilder, "Device: {0}", SystemInfo.deviceModel);
		AddEmailLine(stringBuilder, "OS Version: {0}", SystemInfo.operatingSystem);

		// Escaping keeps spaces, line breaks and symbols in the subject and body from breaking the
		// mailto query string.
		string uri = string.Format("mailto:{0}?subject={1}&body={2}", email, subject, EscapeUrl(stringBuilder.ToString()));
		Application.OpenURL(uri);
	}

	private void AddEmailLine(StringBuilder stringBuilder, string line, params object[] parameters)
	{
		// Each line goes through string.Format, so a literal brace in the line text must be
		// doubled even when no parameters are passed.
		stringBuilder.AppendLine(string.Format(line, parameters));
	}
	
	public void OnClickedTermsOfService()
	{
		Application.OpenURL("https://www.studio.example/terms-of-service/");
	}

	public void OnClickedPrivacyPolicy()
	{
		Application.OpenURL("https://www.studio.example/privacy-policy/");
	}
}
