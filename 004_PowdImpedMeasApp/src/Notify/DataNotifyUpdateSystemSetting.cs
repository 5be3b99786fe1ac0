using DS;
using DS.Core;

namespace Notify
{
	class DataNotifyUpdateSystemSetting
	{
	}
}
