/*
 * Product update urgency levels, from no update to a forced one.
 */
namespace Launcher.Core.Product.Models;

public enum ProductUpdateMode
{
    None,
    Soft,
    Force
}
