// Stands in for GoogleMobileAds.Api.RewardBasedVideoAd: loads at once; Show plays the video through, rewards, closes (events raised synchronously).
using System;

namespace GoogleMobileAds.Api
{
	public class RewardBasedVideoAd
	{
		public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad { add { } remove { } }
		public event EventHandler<EventArgs> OnAdOpening;
		public event EventHandler<EventArgs> OnAdStarted;
		public event EventHandler<Reward> OnAdRewarded;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<EventArgs> OnAdLeavingApplication { add { } remove { } }

		bool m_loaded;

		RewardBasedVideoAd() { }

		public bool IsLoaded() { return m_loaded; }

		public void LoadAd(AdRequest request, string adUnitId)
		{
			m_loaded = true;
			OnAdLoaded?.Invoke(this, EventArgs.Empty);
		}

		// A loaded video is used up by one showing.
		public void Show()
		{
			if (!m_loaded)
				return;
			m_loaded = false;
			OnAdOpening?.Invoke(this, EventArgs.Empty);
			OnAdStarted?.Invoke(this, EventArgs.Empty);
			OnAdRewarded?.Invoke(this, new Reward { Type = "Reward", Amount = 1 });
			OnAdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
