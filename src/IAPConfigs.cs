/*
 * Holds an array of IAPConfig entries that Newtonsoft.Json reads and writes under the "products"
 * key.
 */
using Newtonsoft.Json;

public class IAPConfigs
{
    [JsonProperty("products")]
    public IAPConfig[] products;

    public IAPConfigs( IAPConfig[] products ) {

        this.products = products;
    }
} 
