/*
 * Declares a sealed exception whose constructors forward the message and inner exception unchanged
 * to Exception.
 */
namespace RenveVo {
  using System;

  public sealed class ShpfException : Exception {
    public ShpfException() { }

    public ShpfException(string message)
        : base(message) {
    }

    public ShpfException(string message, Exception innerException)
        : base(message, innerException) {
    }
  }
}
