/*
 * Pairs the inherited Message text with an Exception object held in Exc.
 */
using System;

namespace LorbeRo.Messages.Dialog
{
    public class ErrorMessage : BaseMessage
    {
        public Exception Exc { get; set; }
    }
}
