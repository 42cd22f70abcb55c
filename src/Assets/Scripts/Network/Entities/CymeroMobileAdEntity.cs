/*
 * Builds an ad description from a decoded hashtable. Each of nine string fields is filled through
 * ServiceManager.Instance.DecodeString, but only when its hyphenated key is present, so any field
 * whose key is missing stays null.
 */
using System;
using System.Collections;

using Assets.Scripts.Tools;

namespace Assets.Scripts.Network.Entities
{
	public class CymeroMobileAdEntity
	{
		public string Format;
		public string File;
		public string FileLandscape;
		public string ClickStat1;
		public string ClickStat2;
		public string ClickURL;
		public string OpenType;
		public string Duree;
		public string PixelURL;
		
		/// <summary>
		/// Creates an instance of AdEntity from its hashtable representation
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static CymeroMobileAdEntity CreateCymeroMobileAdEntity(Hashtable data)
		{
			try
			{
				CymeroMobileAdEntity ret = new CymeroMobileAdEntity();
				
				// Every key is tested with ContainsKey before it is decoded, so a partial payload
				// gives a partly filled object instead of an exception. Each check writes only its
				// own field, so the order of the checks does not matter.
				if (data.ContainsKey("format"))
					ret.Format = ServiceManager.Instance.DecodeString(data, "format");
				
				if (data.ContainsKey("file"))
					ret.File = ServiceManager.Instance.DecodeString(data, "file");

				if (data.ContainsKey("file-landscape"))
					ret.FileLandscape = ServiceManager.Instance.DecodeString(data, "file-landscape");
				
				if (data.ContainsKey("click-stat1"))
					ret.ClickStat1 = ServiceManager.Instance.DecodeString(data, "click-stat1");
				
				if (data.ContainsKey("click-stat2"))
					ret.ClickStat2 = ServiceManager.Instance.DecodeString(data, "click-stat2");
				
				if (data.ContainsKey("click-url"))
					ret.ClickURL = ServiceManager.Instance.DecodeString(data, "click-url");
				
				if (data.ContainsKey("open-type"))
					ret.OpenType = ServiceManager.Instance.DecodeString(data, "open-type");
				
				if (data.ContainsKey("duree"))
					ret.Duree = ServiceManager.Instance.DecodeString(data, "duree");
				
				if (data.ContainsKey("pixel-url"))
					ret.PixelURL = ServiceManager.Instance.DecodeString(data, "pixel-url");
				
				return ret;
			}
			catch(Exception e)
			{
				Utils.Log(e.Message);
				// On any exception, including a null data argument, the message is logged and a
				// fresh instance with all fields null is returned in place of null.
				return new CymeroMobileAdEntity();
			}
		}
	}
}
