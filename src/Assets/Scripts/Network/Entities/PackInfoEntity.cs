/*
 * Reads a downloadable pack's name, URL and MD5 string from a hashtable. Decoding errors are
 * logged and give an empty instance.
 */
using System;
using System.Collections;

using Assets.Scripts.Tools;

namespace Assets.Scripts.Network.Entities
{
    public class PackInfoEntity
    {
        public string Name;
        public string URL;
        public string MD5;
        public bool IsUpdateRequired;

        /// <summary>
        /// Creates an instance of PackInfoEntity from its hashtable representation
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static PackInfoEntity CreatePackInfoEntity(Hashtable data)
        {
            try
            {
                PackInfoEntity ret = new PackInfoEntity();

                ret.Name = ServiceManager.Instance.DecodeString(data, "Name");
                ret.URL = ServiceManager.Instance.DecodeString(data, "URL");
                ret.MD5 = ServiceManager.Instance.DecodeString(data, "MD5");
                // IsUpdateRequired is never taken from the data. It is set to false explicitly,
                // which is the same as the field's default.
                ret.IsUpdateRequired = false;

                return ret;
            }
            catch (Exception e)
            {
                Utils.Log(e.Message);
                return new PackInfoEntity();
            }
        }
    }
}
