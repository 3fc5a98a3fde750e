/*
 * Lists the transport kinds a hardware connection can be made over.
 */
namespace PrisaRix.Hardware;

public enum CommunicationType
{ 
    Ethernet, 
    Http, 
    Serial, 
    Parallel,
    WebRTC, 
    File 
}
