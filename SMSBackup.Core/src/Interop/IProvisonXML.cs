/*
 * Single-method contract for applying a provisioning XML string.
 */
namespace SMSBackup.Core.Interop {
    interface IProvisonXML {
        void Provision(string xml);
    }
}
