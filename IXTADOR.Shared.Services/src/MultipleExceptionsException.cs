using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Represents an Exception containing multiple inner Exceptions.
/// </summary>
public class MultipleExceptionsException : Exception
{
    /// <summary>
    /// The inner Exceptions.
    /// </summary>
    public List<Exception> InnerExceptions { get; }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="message">The Exception message</param>
    /// <param name="exceptions">A list of inner Exceptions</param>
    public MultipleExceptionsException(string message, IEnumerable<Exception> exceptions) : base(message)
    {
        // Null is rejected before copying, so InnerExceptions is never null after construction.
        if (exceptions == null)
        {
            throw new ArgumentNullException(nameof(exceptions));
        }

        // Must make copy of the IEnumerable since IEnumerables can be lazy loaded,
        // which can mess up the List<Exception>.
        InnerExceptions = new List<Exception>(exceptions);

        // Make sure there are Exceptions in the list.
        if (!InnerExceptions.Any())
        {
            // An empty sequence is refused, so at least one inner exception is always present.
            throw new ArgumentException("The list of inner exceptions must not be empty.", nameof(exceptions));
        }
    }

    /// <summary>
    /// Creates a new instance.
    /// </summary>
    /// <param name="message">The Exception message</param>
    /// <param name="innerException">The inner Exception</param>
    public MultipleExceptionsException(string message, Exception innerException) : base(message, innerException)
    {
        // The single exception is also passed to the base constructor, so InnerException and
        // InnerExceptions[0] are the same object.
        if (innerException == null)
        {
            throw new ArgumentNullException(nameof(innerException));
        }

        // Even though we're not given a list of Exceptions, add the one we got to a list so we have some consistency.
        InnerExceptions = new List<Exception>
        {
            innerException
        };
    }

    /// <summary>
    /// The string representation of the Exception.
    /// </summary>
    /// <returns>The string representation of the Exception</returns>
    public override string ToString()
    {
        var value = base.ToString();

        // Each inner exception is appended with a 1-based index, e.g. three failures print [1],
        // [2], [3] after the base text.
        if (InnerExceptions != null && InnerExceptions.Any())
        {
            value += Environment.NewLine + "Inner Exceptions:" + Environment.NewLine;
            for (var i = 0; i < InnerExceptions.Count; i++)
            {
                // Each entry repeats the full ToString of that exception, stack trace included, so
                // the result can grow large.
                value += string.Format("  [{0}] {1}{2}", i+1, InnerExceptions[i].ToString(), Environment.NewLine);
            }
        }

        return value;
    }
}
