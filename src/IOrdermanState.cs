/*
 * Declares the state contract for an Orderman device: each device event is a method that receives
 * the OrdermanDevice, ReturnState hands back a state, and two delegates give the signatures for
 * file and log handlers.
 */
namespace KassePelrivexOrdermanSol
{
    public interface IOrdermanState
    {
        void PowerOn(OrdermanDevice OD);
        void PowerOff(OrdermanDevice OD);
        void CreateMask(OrdermanDevice OD);
        void KasseAnforderungMBOX(OrdermanDevice OD);
        void KasseAnforderungDBOX(OrdermanDevice OD);
        void KasseSetMBOX(OrdermanDevice OD);
        void TouchButtonPressed(OrdermanDevice OD);
        void NumpadClosed(OrdermanDevice OD);
        void HandleDaten(OrdermanDevice OD);
        void TouchMenuCard(OrdermanDevice OD);
        IOrdermanState ReturnState();
    }

    public delegate void OrdermanFileHandler(object o, OrdermanFileArgs e);

    public delegate void OrdermanLogFileHandler(object o, LogFileArgs e);
}
