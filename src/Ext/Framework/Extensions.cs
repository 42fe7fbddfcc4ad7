namespace Ext.Framework.Extensions
{
    // The app's extension-method namespace: CollectionInstance imports it but calls none of it.
    public static class Extensions
    {
    }
}
