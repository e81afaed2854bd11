/*
 * Supplies a discount code, or null when there is none.
 */
namespace MiraLor.TagManager.Providers;

public interface IDiscountCodeProvider
{
    string? GetDiscountCode();
}
