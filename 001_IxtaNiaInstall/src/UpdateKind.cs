/*
 * Flags choosing which updates CheckForUpdates offers: executable, courses, or both.
 */
using System;

namespace IxtaNia.Install
{
  [Flags]
  public enum UpdateKind
  {
    Executable = 1,
    Courses = 2,
    All = Executable | Courses,
  }
}
