/*
 * Holds an article menu entry as two plain strings, Art and Element. The constructor sets them and
 * the properties can change them later. Neither value is checked.
 */
namespace KassePelrivexOrdermanSol
{
    public class OrdermanArtikelMenu
    {
        string art;
        string element;

        public OrdermanArtikelMenu(string art, string e)
        {
            this.art = art;
            this.element = e;
        }

        public string Art
        {
            get
            {
                return art;
            }
            set
            {
                art = value;
            }
        }

        public string Element
        {
            get
            {
                return element;
            }
            set
            {
                element = value;
            }
        }
    }
}
