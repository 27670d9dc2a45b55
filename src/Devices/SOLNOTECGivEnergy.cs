/*
 * Links to the GivEnergy cloud API with a Bearer token, finds the account's inverters page by
 * page, then polls each inverter's latest system data and, from time to time, its operating-mode
 * presets. New devices are announced through onAdd and changes through onUpdate. Link resets all
 * per-link state, runs the first refresh synchronously, and only then starts a SOLNOTECPolling
 * cycle whose timeouts call Poll with that link's generation number. Every HTTP call goes through
 * request on one shared session under httpLock, and a generation counter lets Dispose or a newer
 * Link abandon any refresh or poll already in flight. Apply posts a chosen schedule to a preset
 * and makes the next poll re-read every preset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Crestron.SimplSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
  /// <summary>
  /// GivEnergy cloud device. Authentication is a GivEnergy Cloud API token, carried on each request as a
  /// Bearer token. The first inverter found is reported at the top level, and every inverter - including
  /// the first - is also reported as its own device in the Inverters collection.
  /// Polling uses the SOLNOTECPolling helper, which is started only after the first refresh has run.
  /// </summary>
  public partial class SOLNOTECGivEnergy : SOLNOTECBaseActions
  {
    public const string cHost = "https://api.givenergy.cloud/v1/";
    public const string cManufacturer = "GivEnergy";
    /// <summary>
    /// Number of polls that skip preset reads after each full read; RefreshPass reloads
    /// presetCountdown from this value.
    /// </summary>
    public const int cPresetPolls = 10;

    /// <summary>
    /// Base URL, always ending in a slash because request paths are appended directly; Link
    /// normalises it and falls back to cHost when the argument is blank.
    /// </summary>
    string Host = cHost;
    /// <summary>
    /// Trimmed token from the last Link; an empty value makes Link report an invalid token and skip
    /// polling.
    /// </summary>
    string Token = string.Empty;
    /// <summary>
    /// Set when Link gets no token or a request meets 401/403. While it is set, RefreshPass does
    /// nothing and Poll stops the cycle; only Link clears it.
    /// </summary>
    bool refused;
    /// <summary>
    /// Raised at the end of every completed refresh, after all onAdd and onUpdate calls.
    /// </summary>
    public System.Action<SOLNOTECGivEnergy> onStatus;

    public string host => Host;
    public string token => Token;
    /// <summary>
    /// Read only when Link creates the session, so a change takes effect from the next Link.
    /// </summary>
    public int timeoutSeconds { get; set; } = 15;
    public bool wasRefused => refused;
    /// <summary>
    /// Replaced as a whole by each successful Discover; an inverter whose serial is seen again
    /// keeps its object.
    /// </summary>
    public List<GivEnergyInverter> Inverters { get; private set; } = new List<GivEnergyInverter>();

    #region Internal networking

    SOLNOTECHttp http;
    SOLNOTECPolling cycle;
    // Bumped on every link and teardown. Anything scheduled under an earlier value is discarded on arrival.
    volatile int generation;
    readonly object httpLock = new object();   // Serializes use of the shared SOLNOTECHttp session.
    readonly object stateLock = new object();  // Guards the link-state fields below.
    /// <summary>
    /// IDs of devices already announced through onAdd; only these receive onUpdate. Cleared on each
    /// Link, so devices are announced again.
    /// </summary>
    readonly HashSet<string> publishedIds = new HashSet<string>();
    /// <summary>
    /// Consecutive failed polls; reset by a successful refresh and by Link.
    /// </summary>
    int failedPolls;
    int presetCountdown;           // 0 forces a preset read; otherwise counts down one per poll
    bool needsDiscovery;           // Set on every link; cleared once the inverter list has been read.
    bool authExpiryWarned;         // One 402 notice per link.
    bool emptyWarned;              // One empty-inverter-list notice per link.

    volatile int serviceGeneration;  // The link the current requests belong to; errors of older links are ignored.

    // Outcome of the last request(), written and read under httpLock.
    bool lastRequestAnswered;
    int lastRequestStatus;
    string lastResponseBody;

    #endregion

    #region SOLNOTECBaseActions

    public override string ToString()
    {
      // Used in console messages, for example "GivEnergy 2" for two inverters.
      return string.Format("GivEnergy {0}", Inverters.Count);
    }

    public void setConsole(System.Action<string> console)
    {
      onConsole = console;
      onConsole?.Invoke("setConsole()");
      // Link swaps the session under the same lock, so the console is set on whichever session is
      // current.
      lock (httpLock)
        if (http != null) http.onConsole = console;
      lock (stateLock)
        if (cycle != null) cycle.onConsole = console;
      foreach (SOLNOTECBaseDevice device in Children()) device.onConsole = console;
    }

    /// <summary>Every inverter's devices, in inverter order.</summary>
    public override IEnumerable<SOLNOTECBaseDevice> Children()
    {
      return Inverters.SelectMany(delegate(GivEnergyInverter i) { return i.devices(); });
    }

    #endregion

    #region Link and teardown

    /// <summary>
    /// Returns true only when the first refresh succeeded. It returns false for an empty or refused
    /// token, a failed first refresh, a superseded link or an exception. A failed first refresh
    /// that is not a refusal still starts polling, so the link can recover later.
    /// </summary>
    public bool Link(string apiToken, string apiHost = "")
    {
      onConsole?.Invoke("Link() -> " + apiHost);
      try
      {
        // Dispose bumps the generation and drops the old cycle, so polls and refreshes of the
        // previous link return without publishing anything.
        Dispose();
        Token = (apiToken ?? string.Empty).Trim();
        Host = String.IsNullOrEmpty(apiHost?.Trim()) ? cHost : apiHost.Trim().TrimEnd('/') + "/";
        Address = host;

        int gen;
        // The reset happens under httpLock so it cannot change state while a refresh still holds
        // the old session.
        lock (httpLock)
        {
          refused = false;
          failedPolls = 0;
          publishedIds.Clear();
          needsDiscovery = true;
          presetCountdown = 0;
          authExpiryWarned = false;
          emptyWarned = false;
          http?.Dispose();
          http = new SOLNOTECHttp(false, true);
          http.onConsole = onConsole;
          http.onException = onException;
          http.Link(host, timeoutSeconds, "");
        }
        lock (stateLock)
        {
          // The new generation is taken after the session exists; the first refresh, every poll
          // and the polling callback below are tied to this value.
          gen = ++generation;
        }

        if (token == string.Empty)
        {
          refused = true;
          onInvalidToken?.Invoke();
          return false;
        }

        // The first refresh runs before polling starts, bracketed by onBegin/onEnd.
        bool refreshed = false;
        onBegin?.Invoke();
        try
        {
          // The first refresh runs on the caller's thread, so Link blocks through discovery and
          // the first state reads.
          lock (httpLock)
            refreshed = RefreshPass(gen);
        }
        finally
        {
          onEnd?.Invoke();
        }

        // A 401/403 during that refresh means polling would only repeat the refusal, so no cycle
        // is created.
        if (wasRefused)
          return false;

        SOLNOTECPolling newCycle = new SOLNOTECPolling
        {
          onConsole = onConsole,
          onException = onException,
          onTimedout = () => Poll(gen),
          backoffMaximum = 900
        };
        // If Dispose or another Link ran during the first refresh, this cycle belongs to a dead
        // generation and is discarded instead of installed.
        lock (stateLock)
        {
          if (gen != generation)
          {
            newCycle.Dispose();
            return false;
          }
          cycle = newCycle;
        }
        newCycle.Start(pollingSeconds);
        // The failed first refresh is reported to the cycle the same way Poll reports later
        // failures.
        if (!refreshed)
          newCycle.Failed();

        return refreshed;
      }
      catch (Exception e)
      {
        onException?.Invoke("SOLNOTECGivenergy Link()", e);
      }
      return false;
    }

    /// <summary>
    /// Asks GivEnergy whether it still recognises the token and the Host <i>without linking a polling device</i>
    /// &#8212; the caller's way of validating the credentials before creating a hub.
    /// <para>Three outcomes:
    /// <list type="bullet">
    ///   <item><b>true</b> &#8212; GivEnergy accepted the token (HTTP 2xx), or answered HTTP 402.
    ///   Proceed with <see cref="Link(string,string)"/>.</item>
    ///   <item><b>false</b> &#8212; GivEnergy definitively refused the token (HTTP 401/403) or, with no
    ///   token at all, the check could not be made. Do not link; prompt for different credentials.</item>
    ///   <item><b>null</b> &#8212; could not decide (the host is unreachable, or GivEnergy answered with an
    ///   unrecognised status). Treated as unverified rather than as a definitive failure.</item>
    /// </list></para>
    /// The check uses a short timeout and opens its own transport, so it does not disturb a running instance
    /// or any registered device.
    /// </summary>
    /// <param name="apiToken">GivEnergy Cloud API token to verify.</param>
    /// <param name="apiHost">Base API URL. Defaults to <see cref="cHost"/> when empty.</param>
    /// <returns>true / false / null as described above.</returns>
    public bool? checkLogin(string apiToken, string apiHost = "")
    {
      onConsole?.Invoke("checkLogin() -> " + apiHost);
      try
      {
        string token = (apiToken ?? string.Empty).Trim();
        // No token at all is itself a definitive "do not link" answer, but there is nothing to send.
        if (token == string.Empty)
          return false;

        // Same normalisation as Link, kept local so the running link's Host is untouched.
        string baseUrl = String.IsNullOrEmpty(apiHost?.Trim()) ? cHost : apiHost.Trim().TrimEnd('/') + "/";

        using (SOLNOTECHttp probe = new SOLNOTECHttp(false, true))
        {
          probe.onConsole = onConsole;
          probe.onException = onException;
          // Uses an 8-second timeout, independent of timeoutSeconds.
          probe.Link(baseUrl, 8, "");

          // Reads the inverter list, the endpoint Discover pages through, with a one-off header
          // set built for this token.
          probe.sendString(SOLNOTECHttp.cGet, baseUrl + "hardware/inverter", null, authHeaders(token), "");

          if (!probe.Answered)
            return null;             // Host unreachable - cannot decide.

          if (probe.Succeeded)
            return true;             // 2xx - GivEnergy recognised the token.

          if (probe.Status == 402)
            return true;             // Recognised, but HTTP 402.

          if (probe.Status == 401 || probe.Status == 403)
            return false;            // Definitively refused - do not link.

          return null;               // Some other status - cannot decide.
        }
      }
      catch (Exception e)
      {
        onException?.Invoke("SOLNOTECGivEnergy checkLogin()", e);
      }
      return null;
    }

    /// <summary>Runs one poll of the current link.</summary>
    public void pollingUpdate()
    {
      onConsole?.Invoke("pollingUpdate()");
      // Runs on the caller's thread with the current generation, outside the cycle's schedule; the
      // outcome is still reported to the cycle.
      Poll(generation);
    }

    /// <summary>
    /// Runs one refresh for link gen and passes the outcome to the polling cycle. Success resets
    /// the failure count, a refusal stops the cycle and marks every device unavailable, and the
    /// third consecutive failure marks devices unavailable.
    /// </summary>
    void Poll(int gen)
    {
      onConsole?.Invoke(string.Format("Poll({0})", gen));
      if (gen != generation) return;                             // A newer link (or teardown) took over.

      bool refreshed;
      // Captured before the refresh, because Dispose can clear the field while the refresh runs.
      SOLNOTECPolling currentCycle = cycle;
      lock (httpLock)
      {
        refreshed = RefreshPass(gen);
      }

      if (gen != generation) return;                             // A newer link/teardown won while refreshing.

      if (wasRefused)
      {
        currentCycle?.Stop();
        SetLinked(false);
        return;
      }

      if (refreshed)
      {
        failedPolls = 0;
        currentCycle?.Succeeded();
      }
      else
      {
        failedPolls++;
        currentCycle?.Failed();
        // Only reaching exactly three triggers this; later failures leave devices unavailable
        // without repeating updates, and the next completed refresh makes devices added to
        // presetsChecked available again.
        if (failedPolls == 3)
          SetLinked(false);
      }
    }

    /// <summary>Forces an immediate refresh of mode state and every preset.</summary>
    public void Refresh()
    {
      onConsole?.Invoke("Refresh()");
      // Zero makes the next refresh read every preset; with no cycle, only the countdown is reset.
      presetCountdown = 0;
      cycle?.PollNow();
    }

    /// <summary>Stops polling, abandons any outstanding refresh and releases the session.</summary>
    public override void Dispose()
    {
      onConsole?.Invoke("Dispose()");
      try
      {
        SOLNOTECPolling old;
        // The generation bump and the cycle swap share stateLock with Link's install step, so a
        // cycle is either disposed here or discarded by Link.
        lock (stateLock)
        {
          generation++;
          old = cycle;
          cycle = null;
        }
        old?.Dispose();
        // Taken under httpLock, like Link's swap, so a refresh still using the session ends first.
        lock (httpLock)
        {
          http?.Dispose();
          http = null;
        }
        // SetLinked runs while isLinked is still true, so announced devices get their unavailable
        // update before the flag is cleared.
        if (isLinked) SetLinked(false);
        isLinked = false;
      }
      catch (Exception e)
      {
        onException?.Invoke("Dispose()", e);
      }
    }

    #endregion

    #region Transport

    /// <summary>
    /// Built for each request; checkLogin passes its own token and request passes the linked one.
    /// </summary>
    static Dictionary<string, string> authHeaders(string apiToken)
    {
      return new Dictionary<string, string>
      {
        { "Authorization", "Bearer " + apiToken },
        { "Accept", SOLNOTECHttp.cJson }
      };
    }

    /// <summary>
    /// Sends one call on the shared session and returns parsed JSON on 2xx. It returns null for no
    /// session, no answer, a non-2xx status or an exception. Callers must hold httpLock, since the
    /// session and the last* fields are shared; they read those fields afterwards to classify a
    /// null result.
    /// </summary>
    JToken request(string method, string urlPath, JObject body)
    {
      onConsole?.Invoke("request() " + method + " " + urlPath + " " + body?.ToString(Formatting.None));

      // Cleared first so that a null return before sending reads as unanswered.
      lastRequestAnswered = false;
      lastRequestStatus = 0;
      lastResponseBody = null;

      try
      {
        if (http == null)
          return null;

        string responseBody = http.sendString(method, host + urlPath, body?.ToString(Formatting.None), authHeaders(token), string.Empty);

        lastRequestAnswered = http.Answered;
        lastRequestStatus = http.Status;
        lastResponseBody = responseBody;

        if (!lastRequestAnswered)
        {
          onConsole?.Invoke("SOLNOTECGivEnergy request() " + urlPath + " did not answer (" + http.NoAnswerReason + ")");
          return null;
        }

        if (http.Succeeded)
        {
          try
          {
            // An empty 2xx body parses as {}, an empty JObject, which callers treat as success
            // without data.
            return JToken.Parse(String.IsNullOrEmpty(responseBody) ? "{}" : responseBody);
          }
          catch
          {
            return new JObject();   // A 2xx with a non-JSON body (e.g. a bare 204) counts as success.
          }
        }

        onConsole?.Invoke(string.Format("request() {0} failed - status={1} body={2}", urlPath, lastRequestStatus, responseBody));

        // Failures are only acted on for the link that issued the request.
        if (generation != serviceGeneration) return null;

        if (lastRequestStatus == 401 || lastRequestStatus == 403)
        {
          // Reported once: later 401/403 answers while refused just return null.
          if (!wasRefused)
          {
            refused = true;
            onError?.Invoke(string.Format("GivEnergy rejected the token (HTTP {0}) - re-link with a current token", lastRequestStatus));
            onInvalidToken?.Invoke();
          }
        }
        else if (lastRequestStatus == 402 && !authExpiryWarned)
        {
          authExpiryWarned = true;
          onError?.Invoke("GivEnergy answered " + urlPath + " with HTTP 402");
        }
      }
      catch (Exception e)
      {
        onException?.Invoke("SOLNOTECGivEnergy request() " + method + " " + urlPath, e);
      }
      return null;
    }

    /// <summary>
    /// Used by Apply after a failed request to pull a message from the raw body; unparseable text
    /// or JSON that is not an object gives null.
    /// </summary>
    JObject parseResponseBody(string responseBody)
    {
      onConsole?.Invoke("parseResponseBody()");
      try
      {
        return String.IsNullOrEmpty(responseBody) ? null : JToken.Parse(responseBody) as JObject;
      }
      catch
      {
        return null;
      }
    }

    /// <summary>
    /// Classifies the last null result: no answer, 429 or any 5xx gives true and ends a refresh
    /// pass, while other statuses such as 404 are skipped per inverter or preset.
    /// </summary>
    bool shouldRetryAfterNoAnswer()
    {
      return !lastRequestAnswered || lastRequestStatus == 429 || lastRequestStatus >= 500;
    }

    /// <summary>
    /// Posts schedule item index of mode to the inverter's preset endpoint and returns true when
    /// GivEnergy accepts it. A null response, or a body whose data is boolean false, counts as a
    /// refusal: the mode is flagged forceChanged and updated, and the reason comes from the body's
    /// message or else the HTTP status.
    /// </summary>
    internal bool Apply(GivEnergyMode mode, int index)
    {
      onConsole?.Invoke(string.Format("Apply({0}, {1})", mode?.ID, index));
      try
      {
        if (mode == null || index < 0 || index >= mode.Items.Count)
          return false;

        JObject settings = mode.command(index);

        JToken response;
        string responseReason;
        string applyResponseBody;
        lock (httpLock)
        {
          // Ties any 401/403/402 handling inside request to the current link.
          serviceGeneration = generation;
          response = request(SOLNOTECHttp.cPost, "inverter/" + mode.Inverter.Serial + "/presets/" + mode.Preset, settings);
          // Captured inside the lock because the next request overwrites these fields.
          responseReason = lastRequestAnswered ? string.Format("HTTP {0}", lastRequestStatus) : "no answer";
          applyResponseBody = lastResponseBody;
        }

        JObject responseObject = response as JObject;
        // Example: a 200 with {"data":false,"message":"Busy"} reports "Busy", and a 500 with a
        // non-JSON body reports "HTTP 500".
        if (response == null || (responseObject != null && responseObject["data"] != null &&
                                 responseObject["data"].Type == JTokenType.Boolean && !(bool) responseObject["data"]))
        {
          if (responseObject == null)
            responseObject = parseResponseBody(applyResponseBody);

          if (responseObject != null && responseObject["message"] != null && responseObject["message"].Type == JTokenType.String)
            responseReason = (string) responseObject["message"];
          onError?.Invoke("Apply() refused - preset " + mode.Inverter.Serial + "/" + mode.Name + " " + mode.Items[index] + " - " + responseReason);
          mode.forceChanged = true;
          onUpdate?.Invoke(mode);
          presetCountdown = 0;          // The next poll re-reads every preset so the keypad matches the cloud.
          return false;
        }

        // onUpdate is raised only when setCurrent returns true.
        if (mode.setCurrent(index))
          onUpdate?.Invoke(mode);
        // Success also resets the countdown, so the next poll reads the preset back from the
        // cloud.
        presetCountdown = 0;
        return true;
      }
      catch (Exception e)
      {
        onException?.Invoke("SOLNOTECGivenergy Apply()", e);
      }
      return false;
    }

    #endregion

    #region Topology and state

    /// <summary>
    /// Runs one synchronous pass for link gen, with httpLock held by the caller. It discovers
    /// inverters when needed, reads each inverter's latest system data and, when due, its presets,
    /// then publishes availability and changes. It returns true only when the pass finishes for the
    /// current generation; a partial pass publishes what changed through TryCommit and returns
    /// false.
    /// </summary>
    bool RefreshPass(int gen)
    {
      onConsole?.Invoke(string.Format("RefreshPass({0}, {1})", gen, isLinked));

      if (gen != generation || wasRefused) return false;

      // Lets request act on auth failures met during this pass.
      serviceGeneration = gen;

      List<SOLNOTECBaseDevice> changed = new List<SOLNOTECBaseDevice>();
      // Devices confirmed during this pass; after the loop these become available, and
      // earlier-announced devices missing from it become unavailable.
      HashSet<SOLNOTECBaseDevice> presetsChecked = new HashSet<SOLNOTECBaseDevice>();

      try
      {
        if (needsDiscovery || Inverters.Count == 0)
        {
          if (!Discover())
            return false;
        }

        if (gen != generation)                // Discovery is the longest step; re-check before reading state.
          return false;

        bool once = false;

        // Presets are read on every cPresetPolls-th poll, or sooner when presetCountdown is reset.
        bool enumerate = presetCountdown <= 0;

        // With cPresetPolls 10, a read at countdown 0 sets it to 10, the next ten polls count 10
        // down to 0 without reading, and the following poll reads again.
        presetCountdown = enumerate ? cPresetPolls : presetCountdown - 1;

        // Iterates a copy, so a replacement of Inverters cannot disturb the loop.
        foreach (GivEnergyInverter inverter in Inverters.ToList())
        {
          if (gen != generation || wasRefused)
            return TryCommit(gen, changed);

          JToken response = request(SOLNOTECHttp.cGet, "inverter/" + inverter.Serial + "/system-data/latest", null);
          if (response == null)
          {
            // A failure such as 404 skips only this inverter; no answer, 429, 5xx or a refusal
            // ends the pass and publishes what changed so far.
            if (!shouldRetryAfterNoAnswer() && !wasRefused)
              continue;
            return TryCommit(gen, changed);
          }

          // Accepts the payload either wrapped in data or bare.
          JObject data = (response as JObject)?["data"] as JObject ?? response as JObject;
          if (data == null)
            continue;

          once = true;

          // When updateStatus returns false, this inverter's presets are neither read nor kept
          // available.
          if (!inverter.updateStatus(data, changed, presetsChecked))
            continue;

          if (enumerate)
            refreshPresets(inverter, changed, presetsChecked);
          else
          {
            // Between preset reads, existing modes count as checked so they stay available.
            if (inverter.Eco != null) presetsChecked.Add(inverter.Eco);

            if (inverter.Pause != null) presetsChecked.Add(inverter.Pause);
          }
        }

        // No inverter returned usable data, so the pass fails and link state is left alone.
        if (!once)
          return TryCommit(gen, changed);
      }
      catch (Exception e)
      {
        onException?.Invoke("SOLNOTECGivenergy Discover()", e);
        return TryCommit(gen, changed);
      }

      if (gen != generation)
        return false;

      lock (stateLock)
      {
        if (gen != generation)
          return false;

        // The first completed pass marks the hub linked and online; later passes leave these flags
        // set.
        if (!isLinked)
        {
          isLinked = true;
          isOnline = true;
          onConsole?.Invoke(string.Format("{0} linked", this));
        }
      }

      // Devices first seen in this pass are announced with onAdd below and are excluded from the
      // unavailable sweep.
      List<SOLNOTECBaseDevice> available = Children().Where(delegate(SOLNOTECBaseDevice d) { return !publishedIds.Contains(d.ID); }).ToList();
      foreach (SOLNOTECBaseDevice device in available)
        publishedIds.Add(device.ID);

      foreach (SOLNOTECBaseDevice device in presetsChecked)
        if (!device.isAvailable)
        {
          device.isAvailable = true;
          if (!changed.Contains(device)) changed.Add(device);
        }

      // Example: if an announced Pause mode's preset read returned 404 in this pass, it is missing
      // from presetsChecked and is set unavailable here.
      foreach (SOLNOTECBaseDevice device in Children())
        if (!presetsChecked.Contains(device) && device.isAvailable &&
            publishedIds.Contains(device.ID) && !available.Contains(device))
        {
          device.isAvailable = false;
          if (!changed.Contains(device)) changed.Add(device);
        }
      // The generation is checked again before anything is published.
      if (gen != generation)
        return false;

      foreach (SOLNOTECBaseDevice device in available)
        onAdd?.Invoke(device);

      // Changes are reported once each, and only for announced devices.
      foreach (SOLNOTECBaseDevice device in changed.Distinct().Where(delegate(SOLNOTECBaseDevice d) { return publishedIds.Contains(d.ID); }))
        onUpdate?.Invoke(device);
      onStatus?.Invoke(this);
      return true;
    }

    /// <summary>Publishes the devices changed so far, if the link they describe is still current.</summary>
    ///
    /// <returns>Always <c>false</c>: the refresh did not complete.</returns>
    bool TryCommit(int gen, List<SOLNOTECBaseDevice> changed)
    {
      onConsole?.Invoke(string.Format("TryCommit({0})", changed.Count));
      // A superseded pass publishes nothing.
      if (gen == generation)
      {
        foreach (SOLNOTECBaseDevice device in changed.Distinct().ToList())
          if (publishedIds.Contains(device.ID))
            onUpdate?.Invoke(device);
      }
      return false;
    }

    /// <summary>
    /// Pages through the account's inverter list, 50 rows per page for at most 20 pages, and
    /// replaces Inverters with what it found, reusing existing objects by serial. It returns false,
    /// leaving Inverters and needsDiscovery as they were, when a page request fails or nothing is
    /// found.
    /// </summary>
    bool Discover()
    {
      onConsole?.Invoke("Discover()");
      List<GivEnergyInverter> found = new List<GivEnergyInverter>();

      for (int page = 1; page <= 20; page++)
      {
        JToken response = request(SOLNOTECHttp.cGet, string.Format("hardware/inverter?page={0}&pageSize={1}", page, 50), null);
        if (response == null)
          return false;

        JArray rows = (response as JObject)?["data"] as JArray;
        // A response without a data array ends paging and keeps the rows gathered so far.
        if (rows == null)
          break;

        foreach (JToken row in rows)
        {
          JObject device = (row as JObject)?["inverter"] as JObject;
          string serial = GivEnergyInverter.text(device?["serial"]);
          // Rows whose serial comes back empty, or repeats one already found, are skipped.
          if (serial == string.Empty || found.Any(delegate(GivEnergyInverter x) { return x.Serial == serial; }))
            continue;

          GivEnergyInverter existing = Inverters.FirstOrDefault(delegate(GivEnergyInverter i) { return i.Serial == serial; });
          if (existing != null)
            existing.update(device);
          found.Add(existing ?? new GivEnergyInverter(this, serial, device) { onConsole = onConsole });
        }

        // Example: 73 inverters arrive as 50 rows and then 23, and the short second page ends the
        // loop; at most 1000 rows are read.
        if (rows.Count < 50)
          break;
      }

      if (found.Count == 0)
      {
        // Reported once per link.
        if (!emptyWarned)
          onError?.Invoke("Discover() returned an empty inverter list - verify the token is valid and hardware access is approved");
        emptyWarned = true;
        // needsDiscovery stays set, so every later pass tries discovery again.
        return false;
      }

      bool multiple = found.Count > 1;

      foreach (GivEnergyInverter inverter in found)
        inverter.setShowSerial(multiple);

      // Replace the list without disposing its members, which may still be referenced elsewhere.
      Inverters = found;
      needsDiscovery = false;

      GivEnergyInverter first = found[0];
      // Hub-level identity comes from the first inverter in the order the API returned them.
      SerialNumber = first.Serial;
      Model = first.Model;
      FirmwareVersion = first.Firmware;

      return true;
    }

    /// <summary>
    /// Reads each preset in GivEnergyMode.cPresets for one inverter, analyzes it into the matching
    /// mode, and adds changed modes to changed. An inverter that is not Controllable gets no preset
    /// reads, so its modes are not added to presetsChecked.
    /// </summary>
    void refreshPresets(GivEnergyInverter inverter, List<SOLNOTECBaseDevice> changed, HashSet<SOLNOTECBaseDevice> presetsChecked)
    {
      onConsole?.Invoke(string.Format("refreshPresets({0}, {1})", inverter.Serial, inverter.Controllable));
      if (!inverter.Controllable)
        return;

      foreach (string id in GivEnergyMode.cPresets)
      {
        JToken response = request(SOLNOTECHttp.cGet, "inverter/" + inverter.Serial + "/presets/" + id, null);
        JObject preset = (response as JObject)?["data"] as JObject;
        if (preset == null)
        {
          // A transient failure keeps the mode available and asks for another preset read on the next poll.
          GivEnergyMode existing = id == GivEnergyMode.cEco ? inverter.Eco : inverter.Pause;
          if (existing != null && response == null && shouldRetryAfterNoAnswer())
            presetsChecked.Add(existing);
          // A failure such as 404, or a 2xx without a data object, leaves the mode out of
          // presetsChecked, so RefreshPass may mark it unavailable.
          if (response == null && shouldRetryAfterNoAnswer())
            presetCountdown = 0;
          continue;
        }
        // Every preset that was read counts as checked, whether or not update reports a change.
        GivEnergyMode mode = inverter.getMode(id);
        if (mode.update(preset))
          changed.Add(mode);
        presetsChecked.Add(mode);
      }
    }

    /// <summary>
    /// Sets each child's availability to available, skipping those already in that state; onUpdate
    /// is raised only while the hub is linked and only for announced devices.
    /// </summary>
    void SetLinked(bool available)
    {
      onConsole?.Invoke(string.Format("SetLinked({0})", available));
      // Iterates a copy of Children().
      foreach (SOLNOTECBaseDevice device in Children().ToList())
      {
        if (device.isAvailable == available) continue;
        device.isAvailable = available;
        if (isLinked && publishedIds.Contains(device.ID))
          onUpdate?.Invoke(device);
      }
    }

    #endregion
  }
}
