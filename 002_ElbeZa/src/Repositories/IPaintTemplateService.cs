/*
 * Contract for getting and clearing the paint template and for getting template parameters per
 * passport type and layer number.
 */
using ElbeZa.Entities;

namespace ElbeZa.Repositories
{
    public interface IPaintTemplateService
    {
        PaintTemplate GetPaintTemplate();
        void ClearPaintTemplate();
        TemplateParams GetTemplateParams(string passportTypeName, int layerNr);
    }
}
