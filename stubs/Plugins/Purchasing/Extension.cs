// Stand-in for Unity IAP (UnityEngine.Purchasing.Extension): the module, configuration and extension marker interfaces.
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule
    {
    }

    public interface IStoreConfiguration
    {
    }

    public interface IStoreExtension
    {
    }
}
