// Stands in for the Google Mobile Ads SDK (GoogleMobileAds.Api): MobileAds, AdRequest, BannerView and the event args.
using System;

namespace GoogleMobileAds.Api
{
	public static class MobileAds
	{
		// No ad network here: nothing to start or pause.
		public static void Initialize(string appId) { }
		public static void SetiOSAppPauseOnBackground(bool pause) { }
	}

	public class AdRequest
	{
		AdRequest() { }

		// Targeting only shapes which ad a network would send; the stand-in sends the same one.
		public class Builder
		{
			public Builder AddKeyword(string keyword) { return this; }
			public Builder TagForChildDirectedTreatment(bool tagForChildDirectedTreatment) { return this; }
			public Builder AddExtra(string key, string value) { return this; }
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class BannerView { }

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; init; }
	}

	public class Reward : EventArgs
	{
		public string Type { get; init; }
		public double Amount { get; init; }
	}
}
