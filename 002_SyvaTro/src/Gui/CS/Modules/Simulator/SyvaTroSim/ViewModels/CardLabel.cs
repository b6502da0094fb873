/*
 * Empty card label with only a parameterless constructor.
 */
namespace SyvaTro.Gui.CS.Modules.Simulator.SyvaTroSim.ViewModels;

public class CardLabel
{
    public CardLabel()
    {
    }
}
