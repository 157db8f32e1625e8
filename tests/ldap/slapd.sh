#!/usr/bin/env bash
# Starts (or stops) an OpenLDAP slapd (Debian packages slapd, ldap-utils) for the server's LDAP sign-in
# and LDAP data provider: suffix dc=example,dc=org, manager cn=admin,dc=example,dc=org / secret,
# served on ldap://127.0.0.1:3389 only, data under $LDAP_DIR (default /tmp/credprov-ldap).
# Usage: slapd.sh start | stop | load (load replaces the entries with directory.ldif's).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
dir="${LDAP_DIR:-/tmp/credprov-ldap}"
url="${LDAP_URL:-ldap://127.0.0.1:3389/}"
bind=(-x -H "$url" -D cn=admin,dc=example,dc=org -w secret)
running() { [ -f "$dir/slapd.pid" ] && kill -0 "$(cat "$dir/slapd.pid")" 2>/dev/null; }
case "${1:-start}" in
  start)
    running && exit 0
    mkdir -p "$dir/data"
    cat > "$dir/slapd.conf" <<CONF
include /etc/ldap/schema/core.schema
include /etc/ldap/schema/cosine.schema
include /etc/ldap/schema/nis.schema
include /etc/ldap/schema/inetorgperson.schema
include $here/stitch.schema
modulepath /usr/lib/ldap
moduleload back_mdb
moduleload memberof
pidfile $dir/slapd.pid
argsfile $dir/slapd.args
database mdb
suffix "dc=example,dc=org"
rootdn "cn=admin,dc=example,dc=org"
rootpw secret
directory $dir/data
overlay memberof
access to attrs=userPassword by self write by anonymous auth by * none
access to * by self write by * read
CONF
    slapd -h "$url" -f "$dir/slapd.conf"
    for _ in $(seq 50); do ldapsearch -x -H "$url" -s base -b "" >/dev/null 2>&1 && exit 0; sleep 0.1; done
    echo "slapd did not answer on $url" >&2; exit 1 ;;
  load)
    # (slapd 2.5's memberof overlay stops on deleting an entry that does not exist: delete only what is there.)
    if ldapsearch "${bind[@]}" -s base -b dc=example,dc=org >/dev/null 2>&1; then
      ldapdelete "${bind[@]}" -r dc=example,dc=org
    fi
    ldapadd "${bind[@]}" -f "$here/directory.ldif" >/dev/null ;;
  stop)
    running && kill "$(cat "$dir/slapd.pid")" || true ;;
esac
