/*
 * Pairs a mod resource with an error message for the validation lists.
 */
namespace Alsatix.Monocles
{
    public class ValidationError
    {
        public string Error;
        public IModResource Resource;

        public ValidationError()
        {
        }

        public ValidationError(IModResource res, string err)
        {
            Resource = res;
            Error = err;
        }

        public override string ToString()
        {
            // Resource must be set, or this throws.
            return string.Format("File: {0} Error: {1}", Resource.GetModFile(), Error);
        }
    }
}
