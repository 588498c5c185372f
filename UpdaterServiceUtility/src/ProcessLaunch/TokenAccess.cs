namespace UpdaterServiceUtility.ProcessLaunch
{
    public static class TokenAccess
    {
        /// <summary>
        /// Standard rights required by every access mask, ORed into the full set below.
        /// </summary>
        private const int StandardRightsRequired = 0xF0000;

        // TokenAccess flags on the param. Requied for impersonating logged-in user
        private const int TokenAssignPrimary = 0x00000001;

        private const int TokenDuplicate = 0x00000002;
        private const int TokenImpersonate = 0x00000004;
        private const int TokenQuery = 0x00000008;
        private const int TokenQuerySource = 0x00000010;
        private const int TokenAdjustPrivileges = 0x00000020;
        private const int TokenAdjustGroups = 0x00000040;
        private const int TokenAdjustDefault = 0x00000080;
        private const int TokenAdjustSessionId = 0x00000100;

        /// <summary>
        /// OR's all TokenAccess flags together with the standard required rights.
        /// MSDN recommends to use appropriate flag essentially to minimize the previleges required by funtion caller.
        /// Making flag passable to functions would be ideal approach than providing these methods for getting flags.
        /// </summary>
        /// <returns></returns>
        public static uint GetAllTokenAccess()
        {
            // Sums to 0xF01FF: every token right from 0x1 to 0x100 plus the standard rights,
            // enough for DuplicateTokenEx to produce a primary token.
            return TokenAssignPrimary | TokenDuplicate | TokenImpersonate | TokenQuery | TokenQuerySource |
                   TokenAdjustPrivileges | TokenAdjustGroups | TokenAdjustDefault | TokenAdjustSessionId |
                   StandardRightsRequired;
        }
    }
}
