/*
 * Decodes a server message into flat fields. The common fields are read first, and message_type
 * then decides how the nested "message_data" table is read. Types 1 and 3 record whether the chest
 * holds items, coins or experience, and type 2 takes per-platform ad strings. Types 0, 4 and 5,
 * and any unlisted value, read nothing more. Any failure is logged and gives an empty message.
 */
using System;
using System.Collections;

using Assets.Scripts.Tools;

namespace Assets.Scripts.Network.Entities
{
    public class MessageEntity
    {
        public bool ConfirmationRequired;
        public string MessagePicture;
        public string MessageText;
        public string MessageTitle;
        public string ADAndroid;
        public string ADiOS;
        public bool IsRead;
        public int ID;
        public int MessageType;
        public bool ContainsItem;
        public bool ContainsCoins;
        public bool ContainsXP;
        public int NumberOfCoins;

        /// <summary>
        /// Creates an instance of MessageEntity from its hashtable representation
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static MessageEntity CreateMessageEntity(Hashtable data)
        {
            try
            {
                MessageEntity ret = new MessageEntity();

                ret.ConfirmationRequired = ServiceManager.Instance.DecodeBool(data, "confirmation_required");
                ret.MessagePicture = ServiceManager.Instance.DecodeString(data, "message_picture");
                ret.MessageText = ServiceManager.Instance.DecodeString(data, "message_text");
                ret.MessageTitle = ServiceManager.Instance.DecodeString(data, "message_title");

                ret.ID = ServiceManager.Instance.DecodeInteger(data, "ID");
                ret.IsRead = ServiceManager.Instance.DecodeBool(data, "is_read");
                ret.MessageType = ServiceManager.Instance.DecodeInteger(data, "message_type");
                switch (ret.MessageType)
                {
                    case 0: break; // Alert Message
                    case 1: /* Laucher Message */
                    case 3: /* Laucher Message */
                        // If message_data is absent or is not a table, dataChest is null and the
                        // next indexing throws. That ends in the catch, so the common fields
                        // already read are lost as well.
                        Hashtable dataChest = data["message_data"] as Hashtable;
                        int numberOfItems = 0;
                        int numberOfCoins = 0;
                        if (dataChest["Items"] != null)
                        {
                            numberOfItems = (dataChest["Items"] as ArrayList).Count;
                        }
                        if (dataChest["Currency"] != null)
                        {
                            numberOfCoins = ServiceManager.Instance.DecodeInteger(dataChest["Currency"] as Hashtable, "0");
                        }

                        // Flags are set only for non-zero counts. An empty Items list or a
                        // currency of 0 leaves ContainsItem and ContainsCoins false and
                        // NumberOfCoins at 0. A negative currency still sets ContainsCoins.
                        if (numberOfItems != 0)
                        {
                            ret.ContainsItem = true;
                        }
                        if (numberOfCoins != 0)
                        {
                            ret.ContainsCoins = true;
                            ret.NumberOfCoins = numberOfCoins;
                        }
                        if (dataChest["XP"] != null)
                        {
                            int xp = ServiceManager.Instance.DecodeInteger(dataChest, "XP");
                            // Unlike coins, XP must be positive to count: an XP of 0 or -5 leaves
                            // ContainsXP false. The XP amount itself is not stored.
                            if (xp > 0)
                            {
                                ret.ContainsXP = true;
                            }
                        }
                        break;
                    case 2: /*pub*/
                        // Only type 2 reads the ad strings, so messages of every other type keep
                        // ADiOS and ADAndroid null.
                        Hashtable dataVAST = data["message_data"] as Hashtable;
                        ret.ADiOS = ServiceManager.Instance.DecodeString(dataVAST, "iosAD");
                        ret.ADAndroid = ServiceManager.Instance.DecodeString(dataVAST, "androidAD");
                        break;
                    case 4: break; // Update App
                    case 5: break; // Maintenance
                }


                return ret;
            }
            catch (Exception e)
            {
                Utils.Log(e.Message);
                return new MessageEntity();
            }
        }
    }
}
