/*
 * Builds a new TChild and copies into it, by reflection, every public property of TParent that can
 * be both read and written. Values are assigned as they are, so reference-type properties end up
 * shared by parent and child.
 */
namespace MinerMonitorApp
{
    public class ClassHelper
    {
        public static TChild AutoCopy<TParent, TChild>(TParent parent) where TChild : TParent, new()

        {

            var child = new TChild();

            var type = typeof(TParent);

            var properties = type.GetProperties();

            foreach (var info in properties)

            {

                if (info.CanRead && info.CanWrite)

                {

                    info.SetValue(child, info.GetValue(parent, null), null);

                }

            }

            return child;

        }
    }
}
