/*
 * Holds an OK/CANCEL result enum nested inside an otherwise empty class.
 */
namespace PELRAZO.Utils
{
    public class Enums
    {
        public enum PageResultsOKCANCEL {
            CANCEL  = 0,
            OK      = 1
        };
        public Enums()
        {
        }


       
    }
}
