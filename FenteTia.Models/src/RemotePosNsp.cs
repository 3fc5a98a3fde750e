/*
 * Remote POS provider kinds; the last member is an alias sharing an earlier value.
 */
namespace FenteTia.Models
{
    public enum RemotePosNsp
    {
        Viva,
        Nbg,
        Nexi,
        Euronet,
        Nbg1155 = Nbg
    }
}
