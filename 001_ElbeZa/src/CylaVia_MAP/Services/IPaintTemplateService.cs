/*
 * Contract resolving a passport's graphic style for an optional scale, using the caller's
 * authorization.
 */
using CylaVia_MAP.Entities;
using ElbeZa.Entities;

namespace CylaVia_MAP.Services
{
    public interface IPaintTemplateService
    {
        GeometryProperty GetGeometryProperty(Passport passport, double? scale, string authorization);
    }
}
