// Stand-in for the Prime31 plug-ins' error object, handed to the Facebook failure events. The game
// only prints it.

namespace Prime31
{
    public class P31Error
    {
        private readonly string _message;

        public P31Error(string message)
        {
            _message = message;
        }

        public override string ToString()
        {
            return _message;
        }
    }
}
