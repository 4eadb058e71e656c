/*
 * One row of ResolutionList: it holds a resolution, shows it as text, tints its background when
 * selected and forwards presses to its list.
 */
namespace Alsatix.Monocles
{
    using UnityEngine;

    public class ResolutionListItem : MonoBehaviour
    {
        public UILabel Label;

        public UISprite Background;

        public Color SelectedColor;

        Resolution _info;

        ResolutionList _parent;

        public void SetInfo(ResolutionList parent, Resolution res)
        {
            _info = res;
            _parent = parent;

            // A width of 1920, height of 1080 and refresh rate of 60 display as "1920x1080@60".
            Label.text = string.Format("{0}x{1}@{2}", res.width, res.height, res.refreshRate);
        }

        public Resolution GetInfo()
        {
            return _info;
        }

        public void SetSelected(bool val)
        {
            // Color.clear makes the background invisible when the item is not selected.
            Background.color = val ? SelectedColor : Color.clear;
        }


        public void OnPress()
        {
            _parent.SetSelection(this);
        }
    }
}
