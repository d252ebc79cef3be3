/*
 * Sets tween logging and capacity at startup and offers a check that the page address begins with
 * one of the listed host prefixes.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using DG.Tweening;

public class CoolMathIntegration : PetPumpkin.Singleton<CoolMathIntegration>
{
	#region Web GL Functions
	[DllImport("__Internal", EntryPoint = "RedirectTo")]
    private static extern void RedirectTo();

	[DllImport("__Internal", EntryPoint = "RedirectTo")]
    private static extern void RedirectTo(string url);
	#endregion

	public string[] domains = new string[]{
		"https://maker.example/handshakes",
		"https://maker.example/",
		"https://itch.io/",
		"*.itch.zone",
		"https://maker.example/*",
		"*.hwcdn.net"
	};

	private void Awake()
	{
		DOTween.logBehaviour = LogBehaviour.ErrorsOnly;
		// Preallocates room for 500 tweeners and 50 sequences.
		DOTween.SetTweensCapacity(500, 50);
	}

	private void Start()
	{
	}

	public void CheckDomains()
	{
	}

	private bool IsValidHost(string[] hosts)
	{
		foreach (string item in hosts)
		{
			// Matches only when the URL starts with the entry; an entry found later in the address
			// does not count.
			if (Application.absoluteURL.IndexOf(item) == 0)
			{
				return true;
			}
		}

		return false;

	}
}
