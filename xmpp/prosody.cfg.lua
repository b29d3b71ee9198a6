-- The XMPP server of the game's messaging (JabberHandler, the /xmpp console commands): Debian's
-- prosody on loopback. Domain "localhost" (drararex.jabber.domain in host/run/Data/Config/BuildConfig.xml),
-- client port 5222, anonymous login (the client logs in without a password), the multi-user rooms on
-- conference.localhost. Start: mkdir -p /tmp/game-prosody && prosody --config xmpp/prosody.cfg.lua -F
run_as_root = true
pidfile = "/tmp/game-prosody/prosody.pid"
data_path = "/tmp/game-prosody"
certificates = "/tmp/game-prosody"
log = { info = "*console" }

interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
modules_enabled = { "roster", "saslauth", "disco", "ping" }
modules_disabled = { "s2s" }
c2s_require_encryption = false

VirtualHost "localhost"
	authentication = "anonymous"

Component "conference.localhost" "muc"
