#!/usr/bin/env bash
# Stand-in mail server for runs and tests: Debian's Dovecot (IMAP with STARTTLS, IMAPS,
# SPECIAL-USE Sent/Archive/Trash/Junk) and an aiosmtpd SMTP receiver (smtpd.py) that takes
# AUTH against the same users and delivers into the recipient's INBOX, all on 127.0.0.1.
# The certificate is made here and handed to Mono's trust store with cert-sync.
#   start.sh        start (again) and print the account settings
#   start.sh stop   stop what it started
# Needs root and: dovecot-imapd python3-aiosmtpd openssl mono-complete (see README.md).
set -euo pipefail
STATE=${PELNEVEL_MAIL_STATE:-/tmp/pelnevel-mail}
IMAP_PORT=${IMAP_PORT:-1143} IMAPS_PORT=${IMAPS_PORT:-1993}
SMTP_PORT=${SMTP_PORT:-1587} SMTPS_PORT=${SMTPS_PORT:-1465}
HERE=$(cd "$(dirname "$0")" && pwd)

stop() {
  [ -f "$STATE/dovecot.conf" ] && dovecot -c "$STATE/dovecot.conf" stop 2>/dev/null || true
  [ -f "$STATE/smtpd.pid" ] && kill "$(cat "$STATE/smtpd.pid")" 2>/dev/null || true
  rm -f "$STATE/smtpd.pid"
  sleep 1
}
stop
[ "${1:-}" = stop ] && exit 0

mkdir -p "$STATE/run" "$STATE/mail"
if [ ! -f "$STATE/server.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=PelneVel test CA" \
    -keyout "$STATE/ca.key" -out "$STATE/ca.crt" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$STATE/server.key" -out "$STATE/server.csr" 2>/dev/null
  printf 'subjectAltName=DNS:localhost,IP:127.0.0.1\nextendedKeyUsage=serverAuth\n' > "$STATE/ext.cnf"
  openssl x509 -req -in "$STATE/server.csr" -CA "$STATE/ca.crt" -CAkey "$STATE/ca.key" -CAcreateserial \
    -days 3650 -extfile "$STATE/ext.cnf" -out "$STATE/server.crt" 2>/dev/null
  cp "$STATE/ca.crt" /usr/local/share/ca-certificates/pelnevel-test-ca.crt
  update-ca-certificates >/dev/null 2>&1 || true
  cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
fi

cat > "$STATE/users" <<USERS
alice@localhost:{PLAIN}alice123
bob@localhost:{PLAIN}bob123
USERS

cat > "$STATE/dovecot.conf" <<CONF
base_dir = $STATE/run
state_dir = $STATE/run
log_path = $STATE/dovecot.log
protocols = imap
listen = 127.0.0.1
ssl = yes
ssl_cert = <$STATE/server.crt
ssl_key = <$STATE/server.key
disable_plaintext_auth = yes
auth_mechanisms = plain login
default_login_user = dovenull
default_internal_user = dovecot
first_valid_uid = 1
first_valid_gid = 1
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $STATE/users
}
userdb {
  driver = static
  args = uid=dovecot gid=dovecot home=$STATE/mail/%u
}
mail_location = maildir:~/Maildir
namespace inbox {
  inbox = yes
  separator = /
  mailbox Sent {
    special_use = \\Sent
    auto = subscribe
  }
  mailbox Archive {
    special_use = \\Archive
    auto = subscribe
  }
  mailbox Trash {
    special_use = \\Trash
    auto = subscribe
  }
  mailbox Junk {
    special_use = \\Junk
    auto = subscribe
  }
}
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = $IMAP_PORT
  }
  inet_listener imaps {
    address = 127.0.0.1
    port = $IMAPS_PORT
    ssl = yes
  }
}
CONF
chown -R dovecot:dovecot "$STATE/mail"
chmod 755 "$STATE"
dovecot -c "$STATE/dovecot.conf" </dev/null >/dev/null 2>&1

PELNEVEL_MAIL_STATE=$STATE nohup /usr/bin/python3 "$HERE/smtpd.py" "$SMTP_PORT" "$SMTPS_PORT" \
  < /dev/null > "$STATE/smtpd.log" 2>&1 &
echo $! > "$STATE/smtpd.pid"
for _ in $(seq 50); do
  if (echo > /dev/tcp/127.0.0.1/$IMAPS_PORT) 2>/dev/null && (echo > /dev/tcp/127.0.0.1/$SMTPS_PORT) 2>/dev/null; then break; fi
  sleep 0.2
done

cat <<INFO
PelneVel stub mail server is running (state in $STATE).
Users: alice@localhost / alice123, bob@localhost / bob123
Account dialog, advanced settings:
  IMAP server localhost, port $IMAPS_PORT with SSL (or $IMAP_PORT without SSL = STARTTLS)
  SMTP server localhost, port $SMTPS_PORT with SSL (or $SMTP_PORT without SSL = STARTTLS)
  User name: blank (the e-mail address)
Stop with: $0 stop
INFO
