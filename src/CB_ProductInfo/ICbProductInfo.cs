using System.Collections.Generic;

namespace CB_ProductInfo
{
    // Information about a product, read by the installer and the uninstaller.
    public interface ICbProductInfo
    {
        IDictionary<string, string[]> ProductInfos(IDictionary<string, string[]> parameters);
    }
}
