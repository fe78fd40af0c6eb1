/*
 * Shows Google Mobile Ads: Awake initializes the SDK with the app ID, Start loads a banner along
 * the bottom of the screen, and callers use RequestInterstitial and then ShowInterstitial for
 * full-screen ads. The banner is destroyed when the component is disabled.
 */
using UnityEngine;
using GoogleMobileAds.Api;

public class Ads : MonoBehaviour
{
    public BannerView bannerView;
    private InterstitialAd interstitial;

    private const string adBannerUnitId = "ca-app-pub-0000000000000000/0000000000";
    private const string adInterstitialUnitId = "ca-app-pub-0000000000000000/1111111111";

    private void Awake()
    {
        string appId = "ca-app-pub-0000000000000000~2222222222";

        MobileAds.Initialize(appId);
    }

    private void Start()
    {
        RequestBanner();
    }

    private void RequestBanner()
    {
        this.bannerView = new BannerView(adBannerUnitId, AdSize.Banner, AdPosition.Bottom);
        AdRequest request = new AdRequest.Builder().Build();

        this.bannerView.LoadAd(request);
    }

    /// <summary>
    /// Each call destroys the interstitial and replaces it with a new one; call this ahead of
    /// ShowInterstitial to give the ad time to load.
    /// </summary>
    public void RequestInterstitial()
    {
        if (this.interstitial != null)
        {
            this.interstitial.Destroy();
        }
        this.interstitial = new InterstitialAd(adInterstitialUnitId);
        AdRequest request = new AdRequest.Builder().Build();

        this.interstitial.LoadAd(request);
    }

    public void ShowInterstitial()
    {

        // RequestInterstitial must have run before this, or interstitial is still null here; an ad
        // that has not finished loading is silently skipped.
        if(this.interstitial.IsLoaded())
        {
            this.interstitial.Show();
        }
    }

    private void OnDisable() {
        // Only the banner is released here; it is created in Start.
        this.bannerView.Destroy();
    }
}
