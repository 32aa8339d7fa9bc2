/*
 * Holds a single public boolean flag, picturesAsExternalData, with no logic.
 */
namespace ElbeZa.Entities
{
    public class AppConfig
    {
        public bool picturesAsExternalData;
    }
}
