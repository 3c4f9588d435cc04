/*
 * DirectSMSService sets Send only when a message's flags value is 0x21.
 */
namespace SMSBackup.Core {
    public enum SMSDirection {
        Send,
        Receive
    }
}
