/*
 * Holds one text message: content, time, direction and a recipient list, with joined ";"-separated
 * views of the recipients. Two messages are equal when time, direction and joined phone numbers
 * match, and the hash uses time alone. OrderMessage returns a new newest-first list, grouped by
 * conversation when SMSSetting.Instance.SortingOption asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMSBackup.Core
{
    public class SMS
    {
        public const string CONTENT_FIELD = "0x37001f";
        public const string TIME_FIELD = "0x550040";
        public const string TIME_FIELD_DELIVERY = "0xe060040";
        public const string DIRECTION_FIELD = "0xe070003";
        public const string PHONE_NUMBER_FIELD = "0xc1f001f";

        public string Content { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// 获取接受者们的手机号，以;间隔
        /// </summary>
        public string PhoneNumber
        {
            get
            {
                // Recipients must be assigned before any of these joined properties is read, since
                // Count is taken on it directly.
                if (Recipients.Count > 0)
                {
                    return string.Join(";", Recipients.Select(r => r.PhoneNumber));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取接受者们的通讯簿名字，以;间隔
        /// </summary>
        public string RecipientDisplayNames
        {
            get
            {
                if (Recipients.Count > 0)
                {
                    return string.Join(";", Recipients.Select(r => r.DisplayName));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取接受者们的真实显示名，以;间隔
        /// </summary>
        public string FullRecipientDisplayNames
        {
            get
            {
                if (Recipients.Count > 0)
                {
                    return string.Join(";", Recipients.Select(r => r.FullDisplayName));
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取接受者描述
        /// </summary>
        public string RecipientDescription
        {
            get
            {
                // Any direction other than Receive shows the local user's label; DisplayLanguage 1
                // picks the Chinese label and every other value the English "Me".
                if (this.Direction != SMSDirection.Receive)
                {
                    return SMSSetting.Instance.DisplayLanguage != 1 ? "Me" : "我";
                }
                return this.RecipientDisplayNames;
            }
        }

        public List<Recipient> Recipients { get; set; }
        public SMSDirection Direction { get; set; }

        public override bool Equals(object obj)
        {
            SMS sms = obj as SMS;
            if (sms == null)
            {
                return false;
            }
            // Content is ignored, and the phone numbers are compared as one joined string, so the
            // same recipients in a different order ("1;2" vs "2;1") make the messages unequal.
            return (sms.Time.Equals(Time)
                && sms.Direction.Equals(Direction)
                && sms.PhoneNumber.Equals(PhoneNumber)
                );
        }

        public override int GetHashCode()
        {
            // Hashing only Time stays consistent with Equals, because equal messages always share
            // the same Time.
            return Time.GetHashCode();
        }

        public static List<SMS> OrderMessage(List<SMS> messages)
        {
            if (SMSSetting.Instance.SortingOption == SMSSortingOption.SortByConversation)
            {

                // The sort runs before grouping, and LINQ grouping keeps groups in the order their
                // first element appears and keeps elements in source order. Conversations
                // therefore follow their newest message, each newest first: A 10:00, B 9:00, A
                // 8:00 becomes A 10:00, A 8:00, B 9:00.
                var group = from m in (from m in messages
                                       orderby m.Time descending
                                       select m)
                            group m by m.RecipientDisplayNames into g
                            select g;

                List<SMS> orderMessages = new List<SMS>(messages.Count);
                foreach (var g in group)
                {
                    orderMessages.AddRange(from s in g
                                           select s);
                }
                return orderMessages;

            }
            // Both branches build a new list and leave the input list unchanged.
            return (from s in messages orderby s.Time descending select s).ToList();
        }

    }
}
