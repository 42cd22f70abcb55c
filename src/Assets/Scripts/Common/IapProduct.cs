/*
 * A purchasable token package, built from a server package entity by copying its item store ID,
 * ID, currency amounts and sale flag. Its two AllopassType-keyed maps, for buy URLs and prices,
 * start empty and are filled by other code. IapProductComparer orders products by their
 * ItemStoreID strings.
 */
using Assets.Scripts.Network.Entities;
using System;
using System.Collections.Generic;


namespace Assets.Scripts.Common
{
    public class IapProduct
    {
        public string ItemStoreID;
        public string ID; 
        public int TokensTotal;
        public int TokensBonus;
        public int TokensBonusPercent;
        public bool IsOnSale;
        public Dictionary<AllopassType, string> AllopassBuyURLS;
        public Dictionary<AllopassType, string> RealPrices;
        public string RealPrice = "999.999 EUR";

        public IapProduct() { }

        public IapProduct(IapPackageEntity iAPEntity)
        {
            ItemStoreID = iAPEntity.ItemStoreID;
            TokensTotal = iAPEntity.CurrencyTotal;
            TokensBonus = iAPEntity.CurrencyBase;
            TokensBonusPercent = iAPEntity.CurrencyBonusPercent;
            // The product counts as on sale only when CurrencySale is exactly 1; any other value,
            // such as 0 or 2, gives false.
            IsOnSale = iAPEntity.CurrencySale == 1;
            ID = iAPEntity.ID;

            AllopassBuyURLS = new Dictionary<AllopassType, string>();
            RealPrices = new Dictionary<AllopassType, string>();
        }
        public override string ToString()
        {
            return ItemStoreID;
        }
    }

    public class IapProductComparer : IComparer<IapProduct>
    {
        /// <summary>
        /// Uses string.CompareTo, a culture-sensitive comparison, on x's ItemStoreID, so that field
        /// must be non-null for the x argument.
        /// </summary>
        int IComparer<IapProduct>.Compare(IapProduct x, IapProduct y)
        {
            return x.ItemStoreID.CompareTo(y.ItemStoreID);
        }
    }
}
