/*
 * Callback signature passing an item id and a stock id.
 */
namespace Cytedex.Views
{
    public delegate void FinanceListClickHandler(string itemId, string stockId);
}
