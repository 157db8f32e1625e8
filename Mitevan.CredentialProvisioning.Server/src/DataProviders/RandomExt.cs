namespace Mitevan.CredentialProvisioning.Server.DataProviders
{
    public static class RandomExt
    {
        /// <summary>
        /// Returns a value in [min, max); max of 0 means ulong.MaxValue, so the top value itself is
        /// never returned.
        /// </summary>
        public static ulong NextULong(this Random random, ulong min, ulong max)
        {
            if (max == 0)
                max = ulong.MaxValue;
            if (max <= min)
                throw new ArgumentOutOfRangeException("max", "max must be > min!");

            //Working with ulong so that modulo works correctly with values > int.MaxValue
            ulong range = max - min;

            //Prevent a modolo bias; see https://stackoverflow.com/a/10984975/238419 for more information.
            //In the worst case, the expected number of calls is 2 (though usually it's much closer to 1)
            //so this loop doesn't really hurt performance at all.
            ulong value;
            // Redraws values in the uneven top slice so every residue is equally likely; for range
            // 10 values above ulong.MaxValue minus 6 are rejected.
            do
            {
                byte[] buf = new byte[8];
                random.NextBytes(buf);
                value = (ulong)BitConverter.ToInt64(buf, 0);
            } while (value > ulong.MaxValue - ((ulong.MaxValue % range) + 1) % range);

            return (value % range) + min;
        }

        /// <summary>
        /// Upper bound is exclusive; 0 again means the full range.
        /// </summary>
        public static ulong NextULong(this Random random, ulong max) => random.NextULong(0, max);
        public static ulong NextULong(this Random random) => random.NextULong(0, ulong.MaxValue);
    }
}
