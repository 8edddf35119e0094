/*
 * Holds one shared instance, created on the first read of Current, whose Factory stays null until
 * something assigns it.
 */
namespace FogProModule.ProxyInterfaces;

public class ProxyFactoryHolder
{
    private static ProxyFactoryHolder _instance;

    private ProxyFactoryHolder() {}
    
    public static ProxyFactoryHolder Current => _instance ?? (_instance = new ProxyFactoryHolder());

    public IEditOperationFactory Factory { get; set; }
}
