// Stand-in for the mobile ads SDK (GoogleMobileAds.Api), which can't be had here: no network. An ad
// is loaded once LoadAd was called, and each load, show, hide and destroy prints one line, standing
// in for the ad on the screen.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId) { }
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public enum AdPosition { Bottom }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class BannerView
    {
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

        public void LoadAd(AdRequest request) => Console.WriteLine("anuncio: banner cargado");

        public void Hide() => Console.WriteLine("anuncio: banner oculto");

        public void Destroy() => Console.WriteLine("anuncio: banner destruido");
    }

    public class InterstitialAd
    {
        bool loaded;

        public InterstitialAd(string adUnitId) { }

        public void LoadAd(AdRequest request)
        {
            loaded = true;
            Console.WriteLine("anuncio: intersticial cargado");
        }

        public bool IsLoaded() => loaded;

        public void Show() => Console.WriteLine("anuncio: intersticial mostrado");

        public void Destroy() => Console.WriteLine("anuncio: intersticial destruido");
    }
}
