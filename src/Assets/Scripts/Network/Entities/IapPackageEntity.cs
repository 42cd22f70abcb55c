/*
 * Reads one in-app purchase package from a hashtable. It takes the ID and store identifier as
 * strings and the total currency from the "Currency" table's "0" key. It takes the base amount,
 * bonus percentage and optional sale amount from "AppSpecificData". Any exception is logged both
 * through Utils.Log and to Unity's console, and an empty package is returned.
 */
using System;
using System.Collections;

using Assets.Scripts.Tools;

namespace Assets.Scripts.Network.Entities
{
	public class IapPackageEntity
	{
        public string ItemStoreID;

		public string ID;
        public int CurrencyTotal;
        public int CurrencyBonusPercent;
        public int CurrencyBase;
        public int CurrencySale;

		/// <summary>
		/// Creates an instance of IapPackageEntity from its hashtable representation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static IapPackageEntity CreateIapPackageEntity(Hashtable data)
		{
			try
			{
                IapPackageEntity ret = new IapPackageEntity();
                string m_ItemStoreID = ServiceManager.Instance.DecodeString(data, "ItemStoreID");
                ret.CurrencyTotal = ServiceManager.Instance.DecodeInteger(data["Currency"] as Hashtable, "0");
                ret.CurrencyBonusPercent = ServiceManager.Instance.DecodeInteger(data["AppSpecificData"] as Hashtable, "Bonus");
                ret.CurrencyBase = ServiceManager.Instance.DecodeInteger(data["AppSpecificData"] as Hashtable, "Base");
                ret.ID = ServiceManager.Instance.DecodeString(data, "ID");
                // OnSale is optional, and CurrencySale stays 0 when it is absent. A missing
                // AppSpecificData table makes this indexer run on null and throw, which ends in
                // the catch.
                if ((data["AppSpecificData"] as Hashtable)["OnSale"] != null)
                    ret.CurrencySale = ServiceManager.Instance.DecodeInteger(data["AppSpecificData"] as Hashtable, "OnSale");
                // Surrounding whitespace is removed from the store identifier only after all other
                // fields have been read.
                ret.ItemStoreID = m_ItemStoreID.Trim();
				return ret;
			}
			catch(Exception e)
			{
				Utils.Log(e.Message);
                UnityEngine.Debug.LogException(e);
                return new IapPackageEntity();
			}
		}
	}
}
