/*
 * Separates short messages from messenger messages.
 */
namespace SMSBackup.Core {
    public enum MessageType {
        SMS,
        Messenger
    }
}
