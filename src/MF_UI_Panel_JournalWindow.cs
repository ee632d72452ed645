/// <summary>
/// Declares two popup handlers: yes or no on a CItem, and ItemDeletePopup closing.
/// </summary>
internal interface IImportantItemPopupHandler
{
    void ImportantItemPopup_YesPressed(CItem theItem);
    void ImportantItemPopup_NoPressed(CItem theItem);
}


internal interface IItemDeletePopupHandler
{
    void DeletePopupClosed(ItemDeletePopup closedPopup);
}
