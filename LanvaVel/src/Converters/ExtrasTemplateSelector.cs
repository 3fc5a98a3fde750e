using LanvaVel.Models.Kiosk;
using Microsoft.Maui.Controls;

namespace LanvaVel.Converters
{
    /// <summary>
    /// Chooses how a kiosk extra is shown: an extra that comes more than once (Qnt above 1) shows its
    /// quantity template, any other the tick-box template.
    /// </summary>
    class ExtrasTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DefaultExtraTemplate { get; set; }
        public DataTemplate QuantityExtraTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return item is KioskExtra { Qnt: > 1 } ? QuantityExtraTemplate : DefaultExtraTemplate;
        }
    }
}
