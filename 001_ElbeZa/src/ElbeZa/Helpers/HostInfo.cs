/*
 * Holds a host's IP address and name as two settable strings.
 */
namespace ElbeZa.Helpers;

public class HostInfo
{

    public string Ip { get; set; }
    public string Name { get; set; }
}
