/*
 * Declares a class whose constructor takes an exception and keeps nothing.
 */
using System;

namespace Norlelio.Docify.Application.Exceptions
{
    public class ExceptionHandler
    {

        public ExceptionHandler(Exception ex)
        {
        }
    }
}
