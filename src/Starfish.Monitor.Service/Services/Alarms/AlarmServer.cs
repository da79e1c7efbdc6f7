/*
 * Opens and closes alarms in the database in response to events on the info bus. Activating
 * signals add an alarm when no matching open alarm exists, and deactivating signals or close
 * requests by id close the matching alarms. For raw-compared alarms, "matching" also requires a
 * similar Raw text. Each stored change is saved together with a notification from the notification
 * builder. A new-notification broadcast follows once the context is disposed.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using log4net;
using Starfish.Monitor.Service.DB;
using Starfish.Monitor.Service.Entities;
using Starfish.Monitor.Service.Services.Alarms.Similarity.v1;
using Starfish.Monitor.Service.Services.Bus;
using Starfish.Monitor.Service.Services.Notifications;

namespace Starfish.Monitor.Service.Services.Alarms
{
	public class AlarmServer
	{
		private readonly IContextFactory _cf;
		private readonly IInfoBus _bus;
		private readonly INotificationBuilder _notificationBuilder;
		private static readonly ILog _log = LogManager.GetLogger(typeof(AlarmServer));

		public AlarmServer(IContextFactory cf, IInfoBus bus, INotificationBuilder notificationBuilder)
		{
			_cf = cf;
			_bus = bus;
			_notificationBuilder = notificationBuilder;
			// Both handlers are attached here, so from construction on, signals and close requests
			// reach this server as bus events rather than direct calls.
			bus.Signal += HandleSignal;
			bus.CloseAlarmRequest += HandleCloseAlarmRequest;
		}

		private void HandleCloseAlarmRequest(int id)
		{
			Close(x => x.Id == id);
		}

		/// <summary>
		/// Every exception is logged and swallowed, so a failing signal never propagates back to
		/// whoever raised the bus event. Validation failures are logged with their per-property
		/// error text.
		/// </summary>
		private void HandleSignal(Signal signal)
		{
			try
			{
				if (signal.Activate)
				{
					AddIfNew(signal);
				}
				else
				{
					Close(signal.MachineThumbprint, signal.Key);
				}
			}
			catch (System.Data.Entity.Validation.DbEntityValidationException ex)
			{
				_log.Error(ex.ValidationErrorsToString(), ex);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		private void AddIfNew(Signal signal)
		{
			var alarm = signal.Create();
			// With raw comparison, every open alarm for the same machine and key is loaded and
			// tested in memory. The new alarm counts as a duplicate only if some existing Raw text
			// scores above 0.6. For example, an open "Disk C full" blocks "disk c FULL", because
			// lowercased words give identical vectors and a score of 1. Without raw comparison,
			// any open alarm with that machine and key blocks it.
			using (var context = _cf.GetContext())
			{
				//WARNING: http://stackoverflow.com/questions/1363495/linq-to-sql-inserting-from-another-table-causing-multiple-table-selects
				var missingAndNoSimilare = alarm.NeedsRawComparison
					? !context.Alarms.Where(Opened(alarm.MachineThumbprint, alarm.StronglyTypedKey)).ToList().Any(existing => SentenceSimilarity.AreAlmostSame(alarm.Raw, existing.Raw))
					: !context.Alarms.Any(Opened(alarm.MachineThumbprint, alarm.StronglyTypedKey));
				if (missingAndNoSimilare)
				{
					// The alarm is stored only when an arm with this thumbprint exists, so signals
					// from unknown machines are dropped. Labels are loaded for the notification
					// builder.
					var arm = context.Arms.Include(x => x.Labels).SingleOrDefault(x => x.Thumbprint == alarm.MachineThumbprint);
					if (arm != null)
					{
						alarm.Arm = arm;
						// The alarm and its notification go into a single SaveChanges, so either
						// both are written or neither is.
						context.Alarms.Add(alarm);
						context.Notifications.Add(_notificationBuilder.Create(alarm));
						context.SaveChanges();
					}
				}
			}

			_bus.BroadcastNewNotification();
		}

		/// <summary>
		/// Closes every open alarm for this machine and key, not just one.
		/// </summary>
		private void Close(string machineThumbprint, AlarmKey key)
		{
			Close(Opened(machineThumbprint, key));
		}

		private void Close(Expression<Func<Alarm, bool>> expression)
		{
			using (var context = _cf.GetContext())
			{
				// Every matching open alarm is closed: raw-compared signals may have opened several for
				// one machine and key. Arm and Labels are loaded so the notification builder can read them.
				var alarms = context.Alarms.Include(x => x.Arm).Include(x => x.Arm.Labels).Where(expression).ToList();
				if (alarms.Count == 0)
				{
					// With no match, nothing is saved and no broadcast is sent.
					return;
				}
				foreach (var alarm in alarms)
				{
					// Status is set before the notification is built so the builder sees a closed
					// alarm. The row is then deleted in the same save.
					alarm.Status = AlarmStatus.Closed;
					context.Notifications.Add(_notificationBuilder.Create(alarm));
					context.Alarms.Remove(alarm);
				}
				context.SaveChanges();
			}

			_bus.BroadcastNewNotification();
		}

		/// <summary>
		/// Returned as an expression tree so Entity Framework can translate it into a query. The
		/// stored Key column is compared with key.Name, and only Open alarms match.
		/// </summary>
		private static Expression<Func<Alarm, bool>> Opened(string machineThumbprint, AlarmKey key)
		{
			return x => x.Key == key.Name && x.MachineThumbprint == machineThumbprint && x.Status == AlarmStatus.Open;
		}
	}
}
