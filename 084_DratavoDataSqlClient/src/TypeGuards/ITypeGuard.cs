/*
 * Per-type hook: ValidateInput reports a rejected value as an exception, and TransformOutput
 * rewrites a value that was read back.
 */
using System;

namespace Dratavo.Data.SqlClient.TypeGuards
{
    public interface ITypeGuard<T>
    {
        Exception ValidateInput(T value);

        T TransformOutput(T value);
    }
}
