// Stands in for GoogleMobileAds.Api.InterstitialAd: loads at once; Show opens then closes it (events raised synchronously).
using System;

namespace GoogleMobileAds.Api
{
	public class InterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication { add { } remove { } }

		bool m_loaded;

		public InterstitialAd(string adUnitId) { }

		public bool IsLoaded() { return m_loaded; }

		public void LoadAd(AdRequest request)
		{
			m_loaded = true;
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		// An interstitial is shown once.
		public void Show()
		{
			if (!m_loaded)
				return;
			m_loaded = false;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}

		// Releases the ad: nothing is shown or reported after this.
		public void Destroy()
		{
			m_loaded = false;
			OnAdLoaded = OnAdOpening = OnAdClosed = null;
		}
	}
}
