namespace GarroTra.Utilities
{
    public static class ConvertHelper
    {
        /// <summary>
        /// 0 when the value's text is not a whole number.
        /// </summary>
        public static int ToInt(this object value)
        {
            int result;
            int.TryParse(value?.ToString(), out result);
            return result;
        }

        public static bool ToBool(this object value)
        {
            bool result;
            bool.TryParse(value?.ToString(), out result);
            return result;
        }
    }
}
