
/*
 * Represents one Orderman handheld: its serial number, workstation, online status, DeviceApp and
 * OrdermanDaten. It also holds a replaceable IOrdermanState that receives each device event.
 * PowerOn, CreateMask, the Kasse requests, the touch and numpad events and HandleDaten each
 * forward to the current state. They pass the device itself, so the state object can read its data
 * and call SetState to switch to another state. The state starts unset, so SetState must run
 * before any forwarding method; otherwise those calls throw a NullReferenceException.
 */
namespace KassePelrivexOrdermanSol
{
    public class OrdermanDevice
    {
        public enum OrdermanStatus
        {
            Online = 0,
            Offline = 1
        }

        OrdermanDaten _OMDaten;

        private OrdermanStatus _status;
        private IOrdermanState _State;
        private DeviceApp _app;

        public DeviceApp App
        {
            set
            {
                _app = value;
            }
            get
            {
                return _app;
            }
        }


        string _workstation = string.Empty;
        int serial = 0;

        /// <summary>
        /// A new device starts Online, and no state object is assigned here.
        /// </summary>
        public OrdermanDevice(int serialnr, string ws, DeviceApp deviceApp)
        {
            _status = OrdermanStatus.Online;
            _workstation = ws;
            serial = serialnr;
            _app = deviceApp;
        }

        public OrdermanStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }

        public void PowerOn()
        {
            _State.PowerOn(this);
        }

        public void CreateMask()
        {
            _State.CreateMask(this);
        }

        public void PowerOff()
        {
            _State.PowerOff(this);
        }

        /// <summary>
        /// Replaces the object that receives all later forwarded calls; the previous state object
        /// gets no call when it is replaced.
        /// </summary>
        public void SetState(IOrdermanState state)
        {
            _State = state;
        }

        public IOrdermanState GetState()
        {
            return _State;
        }

        public void KasseAnforderungDBOX()
        {
            _State.KasseAnforderungDBOX(this);
        }

        public void KasseAnforderungMBOX()
        {
            _State.KasseAnforderungMBOX(this);
        }

        public void KasseSetMBOX()
        {
            _State.KasseSetMBOX(this);
        }

        public void TouchButtonPressed()
        {
            _State.TouchButtonPressed(this);
        }
        public void NumpadClosed()
        {
            _State.NumpadClosed(this);
        }
        public void HandleDaten()
        {
            _State.HandleDaten(this);
        }

        public void TouchMenuCard()
        {
            _State.TouchMenuCard(this);
        }
        /// <summary>
        /// The serial number is fixed by the constructor and has no setter.
        /// </summary>
        public int Serial
        {
            get
            {
                return serial;
            }
        }
        /// <summary>
        /// Workstation 
        /// </summary>
        public string WS
        {
            get
            {
                return this._workstation;
            }
        }

        /// <summary>
        /// Ordermandaten  
        /// </summary>
        public OrdermanDaten OMDaten
        {
            set
            {
                this._OMDaten = value;
            }
            get
            {
                return this._OMDaten;
            }
        }
    }
}
