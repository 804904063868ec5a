// Stand-in for the OSIsoft AF SDK and its PI / AF servers (see the README): the PI Data Archive
// servers and points of OSIsoft.AF.PI, holding their values in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using OSIsoft.AF.Asset;
using OSIsoft.AF.Data;
using OSIsoft.AF.Time;

namespace OSIsoft.AF.PI
{
    public enum PIPointType { Float16, Float32, Float64, Int16, Int32, String, Digital }

    public enum PIAuthenticationMode { WindowsAuthentication }

    /// <summary>The PI servers known to this process; every instance holds the same server objects.</summary>
    public class PIServers : AFNamedCollection<PIServer>
    {
        public PIServers()
        {
            foreach (var server in StubData.Current.PIServers)
                Add(server);
        }
    }

    public class PIServer : AFObject
    {
        private readonly StubData.Credentials credentials;

        internal PIServer(string name, StubData.Credentials credentials)
        {
            Name = name;
            this.credentials = credentials;
        }

        internal List<PIPoint> Points { get; } = new List<PIPoint>();

        internal bool IsConnected { get; private set; }

        /// <summary>Connects as the process account.</summary>
        public void Connect(bool autoPrompt)
        {
            credentials.Check(Name, null);
            IsConnected = true;
        }

        public void Connect(NetworkCredential credential, PIAuthenticationMode authenticationMode)
        {
            credentials.Check(Name, credential);
            IsConnected = true;
        }

        public void Disconnect()
        {
            IsConnected = false;
        }
    }

    public class PIPoint : AFObject
    {
        /// <summary>The archive: values by time, each of the point's own type.</summary>
        private readonly SortedList<DateTime, object> values = new SortedList<DateTime, object>();

        internal PIPoint(string name, PIPointType pointType, AFEnumerationSet stateSet)
        {
            Name = name;
            PointType = pointType;
            StateSet = stateSet;
        }

        public PIPointType PointType { get; }

        private AFEnumerationSet StateSet { get; }

        private bool IsNumeric => PointType != PIPointType.String && PointType != PIPointType.Digital;

        /// <summary>The points of the server whose name fits the filter (* and ?).</summary>
        public static IEnumerable<PIPoint> FindPIPoints(PIServer server, string nameQuery, string sourceQuery, IEnumerable<string> attributeNames)
        {
            return server.Points.Where(point => StubData.IsMatch(point.Name, nameQuery)).ToList();
        }

        public AFEnumerationSet GetStateSet() => StateSet;

        /// <summary>The latest value, or a bad one where there is none.</summary>
        public AFValue CurrentValue()
        {
            lock (values)
            {
                return values.Count == 0
                    ? AFValue.Bad(new AFTime(DateTime.UtcNow))
                    : new AFValue(values.Values[values.Count - 1], new AFTime(values.Keys[values.Count - 1]));
            }
        }

        /// <summary>
        /// Numbers interpolate linearly between the values on each side of the time; text and
        /// states hold until the next value. Before the first value there is no good value.
        /// </summary>
        internal AFValue InterpolatedValue(AFTime time)
        {
            lock (values)
            {
                var t = time.UtcTime;
                var keys = values.Keys;
                var after = 0;
                while (after < keys.Count && keys[after] <= t)
                    after++;
                if (after == 0)
                    return AFValue.Bad(time);
                var before = after - 1;
                var value = values.Values[before];
                if (IsNumeric && after < keys.Count && keys[before] != t)
                {
                    var fraction = (t - keys[before]).TotalMilliseconds / (keys[after] - keys[before]).TotalMilliseconds;
                    var low = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    var high = Convert.ToDouble(values.Values[after], CultureInfo.InvariantCulture);
                    value = ToPointType(low + fraction * (high - low));
                }
                return new AFValue(value, time);
            }
        }

        /// <summary>count values evenly spaced from the start of the range to its end.</summary>
        public AFValues InterpolatedValuesByCount(AFTimeRange timeRange, int count, string filterExpression, bool includeFilteredValues)
        {
            var start = timeRange.StartTime.UtcTime;
            var step = count > 1 ? TimeSpan.FromTicks((timeRange.EndTime.UtcTime - start).Ticks / (count - 1)) : TimeSpan.Zero;
            var result = new AFValues();
            for (var i = 0; i < count; i++)
                result.Add(InterpolatedValue(new AFTime(start + TimeSpan.FromTicks(step.Ticks * i))));
            return result;
        }

        public void UpdateValue(AFValue value, AFUpdateOption option)
        {
            lock (values)
            {
                values[value.Timestamp.UtcTime] = ToPointType(value.Value);
            }
        }

        public void UpdateValues(AFValues newValues, AFUpdateOption option)
        {
            foreach (var value in newValues)
                UpdateValue(value, option);
        }

        /// <summary>Turns a written or loaded value into one of the point's type; a state is looked up by name.</summary>
        internal object ToPointType(object value)
        {
            if (value == null)
                throw new ArgumentException("No value to write to PI point " + Name);
            switch (PointType)
            {
                case PIPointType.String:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
                case PIPointType.Digital:
                    return value as AFEnumerationValue ?? StateSet[value.ToString()] ??
                        throw new ArgumentException($"'{value}' is not a state of PI point {Name}");
                case PIPointType.Int16:
                    return Convert.ToInt16(Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                case PIPointType.Int32:
                    return Convert.ToInt32(Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture)));
                case PIPointType.Float64:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                default:
                    return Convert.ToSingle(value, CultureInfo.InvariantCulture);
            }
        }
    }

    public class PIPointList : List<PIPoint>
    {
        public AFListResults<PIPoint, AFValue> CurrentValue() =>
            new AFListResults<PIPoint, AFValue>(this.Select(point => point.CurrentValue()).ToList());

        public AFListResults<PIPoint, AFValue> InterpolatedValue(AFTime time) =>
            new AFListResults<PIPoint, AFValue>(this.Select(point => point.InterpolatedValue(time)).ToList());
    }
}
