/*
 * Declares an internal class that has no members or behaviour.
 */
using DS;

namespace Notify
{
	class DataNotifyUpdateSystemSetting
	{
	}
}
