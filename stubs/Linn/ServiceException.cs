// Stand-in (replacement of the UPnP toolkit): a failed UPnP action, from the network or a SOAP fault.
using System;

namespace Linn.ControlPoint
{
	public class ServiceException : Exception
	{
		public ServiceException(string aDescription) : base(aDescription)
		{
			Description = aDescription;
		}

		public string Description { get; private set; }
	}
}
