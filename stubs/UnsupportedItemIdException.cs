// Stands in for the TechHub agent's exception for an item id a plug-in does not serve.
using System;

namespace Torritix.TechHub.Exceptions;

public class UnsupportedItemIdException(string message) : Exception(message);
