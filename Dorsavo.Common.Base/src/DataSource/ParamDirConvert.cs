/*
 * Converts both ways between ParamDir and System.Data.ParameterDirection as extension methods.
 * Return, InOut and Output map to their counterparts, and any other value in either direction
 * becomes Input.
 */
using System.Data;

namespace Dorsavo.DataSource
{
    public static class ParamDirConvert
    {
        public static ParameterDirection DirToDirection(this ParamDir dir)
        {
            switch (dir)
            {
                case ParamDir.Return: return ParameterDirection.ReturnValue;
                case ParamDir.InOut: return ParameterDirection.InputOutput;
                case ParamDir.Output: return ParameterDirection.Output;
                default: return ParameterDirection.Input;
            }
        }
        public static ParamDir DirectionToDir(this ParameterDirection dir)
        {
            switch (dir)
            {
                case ParameterDirection.ReturnValue: return ParamDir.Return;
                case ParameterDirection.Output: return ParamDir.Output;
                case ParameterDirection.InputOutput: return ParamDir.InOut;
                default: return ParamDir.Input;
            }
        }
    }

}
