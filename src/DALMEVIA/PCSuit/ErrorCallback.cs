/*
 * Delegate type for callbacks that receive one integer error code.
 */
namespace DALMEVIA.PCSuit
{
    internal delegate void ErrorCallback(int errcode);
}
