// Plain stand-in for the ads, in-app billing and Facebook services: it records and logs; a purchase is never paid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProGamesKit
{
	public class IAPProduct
	{
		public string productId;
		public string title;
		public string price;
		public string description;
		public string currencyCode;

		public IAPProduct(string productId, string title, string price, string description, string currencyCode)
		{
			this.productId = productId;
			this.title = title;
			this.price = price;
			this.description = description;
			this.currencyCode = currencyCode;
		}
	}

	public static class GameServices
	{
		static bool unityAdsReady;

		public static List<IAPProduct> AvailableProducts { get; private set; }

		// As a store's initialisation does, it fetches the product list, once
		public static void InitIAP()
		{
			if (AvailableProducts == null)
			{
				RequestProductInfo();
			}
			Debug.Log("[GameServices] IAP initialised");
		}

		// The store's list: GameServicesProducts.txt beside the game, or the file GAMESERVICES_PRODUCTS names
		public static List<IAPProduct> RequestProductInfo()
		{
			string path = Environment.GetEnvironmentVariable("GAMESERVICES_PRODUCTS");
			if (string.IsNullOrEmpty(path))
			{
				path = Path.Combine(AppContext.BaseDirectory, "GameServicesProducts.txt");
			}
			AvailableProducts = File.ReadAllLines(path).Where(l => l.Contains("|")).Select(l => l.Split('|'))
				.Select(f => new IAPProduct(f[0], f[1], f[2], f[3], f[4])).ToList();
			return AvailableProducts;
		}

		public static string GetIAPAmountFromDescription(string productId)
		{
			IAPProduct product = AvailableProducts == null ? null : AvailableProducts.Find(p => p.productId == productId);
			return product == null ? string.Empty : product.description.TrimStart('~', '%', ' ');
		}

		public static void IAPPurchaseConsumableItem(string productId)
		{
			Debug.Log("[GameServices] Purchase of " + productId + " refused: not paid, nothing granted");
		}

		public static void InitAdMob() { Debug.Log("[GameServices] AdMob initialised"); }
		public static void CreateAdMobBanner() { Debug.Log("[GameServices] Banner shown"); }
		public static void DestroyAdMobBanner() { Debug.Log("[GameServices] Banner removed"); }
		public static void RequestInterstital() { Debug.Log("[GameServices] Interstitial requested"); }
		public static void DisplayInterstitalIfReady() { Debug.Log("[GameServices] Interstitial shown"); }

		/// <summary>
		/// Ads count as ready as soon as they are initialised, with no loading in between, whereas
		/// a real ad service becomes ready only once an ad has loaded.
		/// </summary>
		public static void InitUnityAds() { unityAdsReady = true; }
		public static bool IsReady() { return unityAdsReady; }

		/// <summary>
		/// The callback runs at once, inside this call, as if the video had been watched to the
		/// end; a real video ad reports back only after it closes.
		/// </summary>
		public static void ShowUnityAd(Action callback)
		{
			Debug.Log("[GameServices] Video ad watched");
			callback();
		}

		public static void LaunchFacebookPage() { Application.OpenURL("https://www.facebook.com/StuntTruckRacing"); }
	}
}
