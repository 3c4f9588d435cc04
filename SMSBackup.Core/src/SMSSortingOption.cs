/*
 * Ordering choices: by conversation, or by time descending.
 */
namespace SMSBackup.Core {
    public enum SMSSortingOption {
        SortByConversation,
        SortByTimeDesending
    }
}
