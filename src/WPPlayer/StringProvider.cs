/*
 * Exposes one Lang instance, created along with the provider, through Resources.
 */
namespace WPPlayer
{
    public class StringProvider
    {
        private readonly Lang _resources = new Lang();

        public Lang Resources { get { return (_resources); } }
    }
}
