/*
 * Adds a layout element to the title and description popup so the description's height can be
 * controlled.
 */
using UnityEngine.UI;

public class TitleDescriptionHeightPopupContentView : TitleDescriptionPopupContentView
{
    public LayoutElement descriptionLayout;
}
