/*
 * Contract for objects that can render themselves through ToSimpleProtocol.
 */
using System;

namespace TelegramLib.Payload.Data
{
    public interface IDataGetSetParameter
    {
        String ToSimpleProtocol();
    }
}
