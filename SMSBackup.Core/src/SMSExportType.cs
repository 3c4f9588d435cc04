/*
 * Export formats for messages: plain text or XML.
 */
namespace SMSBackup.Core {
    public enum SMSExportType {
        TXT,
        XML
    }
}
